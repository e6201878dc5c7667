/*
 * Wraps ServiceStack's HttpResult so the body and the Last-Modified value are exposed as typed
 * Maybe values. It also offers static factories that pair a body with a common status code. The
 * static HttpResponse class only builds HttpResponse<TResponse> instances; headers and status
 * handling are left to HttpResult.
 */
using System.Net;

using ServiceStack.Common.Web;

using WelmeVio.Functional;
using System;
using System.IO;

namespace WelmeVio.WebServices
{
	public class HttpResponse<TResponse> : HttpResult
	{
		public HttpResponse( TResponse response, HttpStatusCode statusCode ) : base( response, statusCode ) { }
		public HttpResponse( TResponse response ) : this( response, HttpStatusCode.OK ) { }
		public HttpResponse( FileInfo fileInfo, bool asAttachment ) : base( fileInfo, asAttachment ) { }
		/// <summary>
		/// Status-only constructor with no body, used by NotModified, NoContent and Redirect.
		/// </summary>
		public HttpResponse( HttpStatusCode statusCode ) { StatusCode = statusCode; }

		/// <summary>
		/// Builds a fresh instance on every access, so callers may change it freely.
		/// </summary>
		public static HttpResponse<TResponse> NotModified { get { return new HttpResponse<TResponse>( HttpStatusCode.NotModified ); } }

		public Maybe<TResponse> Response
		{
			// Gives Nothing when the stored body is null or of another type, for example a string
			// body read through HttpResponse<int>.
			get { return base.Response == null || !( base.Response is TResponse ) ? Maybe<TResponse>.Nothing : ( Maybe<TResponse> ) ( TResponse ) base.Response; }
			// Setting Nothing stores null as the body.
			set { base.Response = value.Select( r => ( object ) r ).FromMaybe( null ); }
		}

		private Maybe<DateTime> lastModified;
		public Maybe<DateTime> LastModified
		{
			get { return lastModified; }
			// The local value is always replaced, but the base LastModified is written only when a
			// value is present; setting Nothing keeps whatever the base already held.
			set { lastModified = value; foreach ( var lm in value ) base.LastModified = lm; }
		}
	}

	public static class HttpResponse
	{
		public static HttpResponse<TResponse> Create<TResponse>( TResponse response, HttpStatusCode statusCode )
		{
			return new HttpResponse<TResponse>( response, statusCode );
		}
		public static HttpResponse<TResponse> Create<TResponse>( TResponse response, FileInfo fileInfo, bool asAttachment )
		{
			return new HttpResponse<TResponse>( fileInfo, asAttachment );
		}

		public static HttpResponse<TResponse> Ok<TResponse>( TResponse response ) { return Create( response, HttpStatusCode.OK ); }

		public static HttpResponse<TResponse> Created<TResponse>( TResponse response ) { return Create( response, HttpStatusCode.Created ); }
		public static HttpResponse<TResponse> Accepted<TResponse>( TResponse response ) { return Create( response, HttpStatusCode.Accepted ); }
		public static HttpResponse<TResponse> NonAuthoritativeInformation<TResponse>( TResponse response ) { return Create( response, HttpStatusCode.NonAuthoritativeInformation ); }
		public static HttpResponse<TResponse> NoContent<TResponse>() { return new HttpResponse<TResponse>( HttpStatusCode.NoContent ); }

		/// <summary>
		/// Sends 302 Found with the given Location header and no body.
		/// </summary>
		public static HttpResponse<TResponse> Redirect<TResponse>( string newLocationUri )
		{
			var response = new HttpResponse<TResponse>( HttpStatusCode.Found );
			response.Headers.Add( "Location", newLocationUri );
			return response;
		}
		public static HttpResponse<TResponse> ResetContent<TResponse>( TResponse response ) { return Create( response, HttpStatusCode.ResetContent ); }
		public static HttpResponse<TResponse> PartialContent<TResponse>( TResponse response ) { return Create( response, HttpStatusCode.PartialContent ); }
	}
}
