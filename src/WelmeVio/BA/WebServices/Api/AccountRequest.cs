/*
 * Defines the request object for single-account operations, all of which need an authenticated
 * caller: read by id or username, create, update and delete. AccountService receives this object
 * for every verb, so one set of fields serves all of them. Each field's ApiMember attributes
 * describe, for the API documentation, where the field travels and whether each verb expects it.
 * Responses are AccountResponse objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using ServiceStack.Logging;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.Common.Web;

using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Every verb needs an authenticated caller. POST and DELETE also need the Admin role and PUT
	/// needs Admin or User, while GET carries no role rule here. Both GET and PUT can be reached by
	/// AccountId or by Username.
	/// </summary>
	[Authenticate]
	[RequiredRole(ApplyTo.Post | ApplyTo.Delete, "Admin")]
	[RequiresAnyRole(ApplyTo.Put, "Admin", "User")]
	[Route("/accounts/{AccountId}", "GET", Summary="Get account", Notes="Get account specified by AccountId.  Can be called by the account holder as well as Superuser Response includes a permitted sites field")]
	[Route("/users/{Username}", "GET", Summary="Get account by username", Notes="Get account specified by Username.  Can be called by the account holder as well as Superuser. Response includes a permitted sites field")]
	[Route("/users/{Username}", "PUT", Summary="Update account by username", Notes="Get account specified by Username.  Can be called by the account holder as well as Superuser.")]
	[Route("/accounts/{AccountId}", "DELETE", Summary="Delete account")]
	[Route("/accounts/{AccountId}", "PUT", Summary="Update account details")]
	[Route("/accounts", "POST", Summary="Create new account", Notes="A new AccountId will be generated for the account and returned in the response.")]
	[ApiResponse(HttpStatusCode.NotFound, "Account not found")]
	[ApiResponse(HttpStatusCode.Conflict, "Duplicate username or account name")]
	public class AccountRequest : IReturn<AccountResponse>, IHasAccountId
	{
		/// <summary>
		/// This is a Guid value type, so on the /users/{Username} routes and on POST it stays
		/// Guid.Empty. GET tries this id first and falls back to Username only when that lookup
		/// finds nothing.
		/// </summary>
		[ApiMember(Verb="GET", IsRequired=false, ParameterType="path", DataType="string", Description="Account identifier")]
		[ApiMember(Verb="PUT", IsRequired=true, ParameterType="path", DataType="string", Description="Account identifier")]
		[ApiMember(Verb="DELETE", IsRequired=true, ParameterType="path", DataType="string", Description="Account identifier")]
		public Guid AccountId { get; set; }

		[ApiMember(Verb="GET", IsRequired=false, ParameterType="path", DataType="string", Description="Account name")]
		[ApiMember(Verb="POST", IsRequired=false, ParameterType="query", DataType="string", Description="Account name")]
		[ApiMember(Verb="PUT", IsRequired=false, ParameterType="query", DataType="string", Description="Account name")]
		public string Name { get; set; }

		/// <summary>
		/// POST rejects a value that equals the service's own Username or that another account
		/// already holds, using an exact string comparison. PUT uses this field to find the account
		/// whose old password and email are checked.
		/// </summary>
		[ApiMember(Verb="GET", IsRequired=false, ParameterType="path", DataType="string", Description="Account login name")]
		[ApiMember(Verb="POST", IsRequired=true, ParameterType="query", DataType="string", Description="Account login name")]
		[ApiMember(Verb="PUT", IsRequired=true, ParameterType="query", DataType="string", Description="Account login name")]
		public string Username { get; set; }

		/// <summary>
		/// This value is never echoed back, because MkAccount always sets Password to null in the
		/// returned Account.
		/// </summary>
		[ApiMember(Verb="GET", IsRequired=false, ParameterType="path", DataType="string", Description="Account password")]
		[ApiMember(Verb="POST", IsRequired=true, ParameterType="body", DataType="string", Description="Account password")]
		[ApiMember(Verb="PUT", IsRequired=true, ParameterType="body", DataType="string", Description="Account password")]
		public string Password { get; set; }

		/// <summary>
		/// Uniqueness is checked against all accounts with a current-culture, case-insensitive
		/// comparison, so a@x and A@X clash. A null email skips the check.
		/// </summary>
		[ApiMember(Verb="GET", IsRequired=false, ParameterType="path", DataType="string", Description="Email address")]
		[ApiMember(Verb="POST", IsRequired=true, ParameterType="query", DataType="string", Description="Email address")]
		[ApiMember(Verb="PUT", IsRequired=false, ParameterType="query", DataType="string", Description="Email address")]
		public string Email { get; set; }

		/// <summary>
		/// PUT compares this with the stored password of the account found by Username only when it
		/// is non-null, and answers 401 on a mismatch.
		/// </summary>
		[ApiMember(Verb="PUT", IsRequired=false, ParameterType="body", DataType="string", Description="Old account password")]
		public string OldPassword { get; set; }

		/// <summary>
		/// Although this is marked required for POST, a null or empty list is replaced there with a
		/// single User role.
		/// </summary>
		[ApiMember(Verb="GET", IsRequired=false, ParameterType="path", DataType="array", Description="Account role")]
		[ApiMember(Verb="POST", IsRequired=true, ParameterType="body", DataType="array", Description="Account role")]
		[ApiMember(Verb="PUT", IsRequired=false, ParameterType="body", DataType="array", Description="Account role")]
		public List<string> Roles { get; set; }

		[ApiMember(Verb="GET", IsRequired=false, ParameterType="path", DataType="string", Description="Comment")]
		[ApiMember(Verb="POST", IsRequired=false, ParameterType="query", DataType="string", Description="Comment")]
		[ApiMember(Verb="PUT", IsRequired=false, ParameterType="query", DataType="string", Description="Comment")]
		public string Comment { get; set; }

		[ApiMember(Verb="GET", IsRequired=false, ParameterType="path", DataType="array", Description="Permitted sites")]
		[ApiMember(Verb="POST", IsRequired=true, ParameterType="body", DataType="array", Description="Permitted sites")]
		[ApiMember(Verb="PUT", IsRequired=false, ParameterType="body", DataType="array", Description="Permitted sites")]
		public List<string> PermittedSites { get; set; }

		/// <summary>
		/// This defaults to false when omitted, since a bool cannot be null.
		/// </summary>
		[ApiMember(Verb="GET", IsRequired=false, ParameterType="path", DataType="boolean", Description="All sites permitted")]
		[ApiMember(Verb="POST", IsRequired=false, ParameterType="query", DataType="boolean", Description="All sites permitted")]
		[ApiMember(Verb="PUT", IsRequired=false, ParameterType="query", DataType="boolean", Description="All sites permitted")]
		public bool AllSitesPermitted { get; set; }

		/// <summary>
		/// In responses this holds the summary text that ListSites builds from the account's site
		/// settings.
		/// </summary>
		[ApiMember(Verb="GET", IsRequired=false, ParameterType="path", DataType="string", Description="Permitted site listing")]
		public string PermittedSiteListing { get; set; }

		public AccountRequest() {}
	}

}
