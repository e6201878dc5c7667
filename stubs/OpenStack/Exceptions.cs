// Stands in for openstack.net (net.openstack, the OpenStack/Rackspace SDK no registry serves): the
// errors its object storage calls raise, by the HTTP status the service answered.
using System;
using System.Net;

namespace net.openstack.Core.Exceptions
{
	/// <summary>
	/// A container still holds objects, so the service refused to delete it (409).
	/// </summary>
	public class ContainerNotEmptyException : Exception
	{
		public ContainerNotEmptyException(string message) : base(message) { }
	}
}

namespace net.openstack.Core.Exceptions.Response
{
	/// <summary>
	/// The answer of a failed request.
	/// </summary>
	public class RestResponse
	{
		public RestResponse(HttpStatusCode statusCode, string content)
		{
			StatusCode = statusCode;
			Content = content;
		}

		public HttpStatusCode StatusCode { get; }

		public string Content { get; }
	}

	/// <summary>
	/// The service answered with an error status.
	/// </summary>
	public class ResponseException : Exception
	{
		public ResponseException(string message, RestResponse response) : base(message)
		{
			Response = response;
		}

		public RestResponse Response { get; }
	}

	/// <summary>
	/// 404: no such container or object.
	/// </summary>
	public class ItemNotFoundException : ResponseException
	{
		public ItemNotFoundException(RestResponse response) : base("The item was not found.", response) { }
	}

	/// <summary>
	/// 401: the identity service refused the user name and key, or the storage refused the token.
	/// </summary>
	public class UserNotAuthorizedException : ResponseException
	{
		public UserNotAuthorizedException(RestResponse response) : base("Unable to authenticate user and retrieve authorized service endpoints.", response) { }
	}
}
