/*
 * Request filter that lets a request through when the caller owns the resource named by the
 * request DTO or holds every required role. Otherwise it ends the request with 403 Invalid Role.
 * Subclasses supply the owner lookup, and the Admin variant fixes the role list to Admin.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.WebHost.Endpoints.Extensions;

using WelmeVio.Functional;

namespace WelmeVio.WebServices
{
	[AttributeUsage(
		AttributeTargets.Class | AttributeTargets.Method,
		Inherited = true, AllowMultiple = true
		)]
	public abstract class RequiredRoleOrOwnerAttribute : AuthenticateAttribute
	{
		protected abstract Maybe<string> GetResourceOwner( object dto );
		public List<string> RequiredRoles { get; set; }

		public RequiredRoleOrOwnerAttribute( ApplyTo applyTo, params string[] roles )
		{
			RequiredRoles = roles.ToList();
			ApplyTo = applyTo;
			Priority = -90;
		}

		public RequiredRoleOrOwnerAttribute( params string[] roles ) : this( ApplyTo.All, roles ) { }

		/// <summary>
		/// Execute the filter based on the values set on this instance.
		/// </summary>
		public override void Execute( IHttpRequest req, IHttpResponse res, object requestDto )
		{
			base.Execute( req, res, requestDto );

			// The base has already closed - which is okay since it could not log in.
			if ( res.IsClosed ) return;

			var session = req.GetSession( false );
			if ( IsResourceOwner( session, requestDto ) ) return;

			if ( HasAllRoles( req, session ) ) return;

			//Custom 403 HTTP Error code
			res.StatusCode = 403;
			res.StatusDescription = "Invalid Role";
			res.EndServiceStackRequest();
		}

		public bool IsResourceOwner( IAuthSession session, object requestDto )
		{
			// Nothing from GetResourceOwner counts as not the owner; an owner must equal
			// session.UserName exactly, case included.
			return GetResourceOwner( requestDto ).Select( owner => owner == session.UserName ).FromMaybe( false );
		}

		/// <summary>
		/// Checks the session as it stands, then refreshes it from the auth repository and checks
		/// again. Only a refresh that makes the check pass is saved back, so a failing request
		/// leaves the stored session unchanged.
		/// </summary>
		public bool HasAllRoles( IHttpRequest req, IAuthSession session, IUserAuthRepository userAuthRepo = null )
		{
			if ( HasAllRoles( session ) ) return true;

			// Still look for update in Auth Repository from underlying providers

			session.UpdateFromUserAuthRepo( req, userAuthRepo );

			if ( HasAllRoles( session ) )
			{
				// And if successful - save it to the session data - it has been authenticated even though the cookie data is not current
				req.SaveSession( session );
				return true;
			}

			return false;
		}

		public bool HasAllRoles( IAuthSession session )
		{
			// With an empty role list, All returns true, so any request passes even without a
			// session; with roles listed, a null session always fails.
			return RequiredRoles.All( requiredRole => session != null && session.HasRole( requiredRole ) );
		}
	}

	[AttributeUsage(
		AttributeTargets.Class | AttributeTargets.Method,
		Inherited = true, AllowMultiple = true
		)]
	public abstract class RequiredAdminOrOwnerAttribute : RequiredRoleOrOwnerAttribute
	{
		public RequiredAdminOrOwnerAttribute( ApplyTo applyTo ) : base( applyTo, new[] { "Admin" } ) { }
		public RequiredAdminOrOwnerAttribute() : this( ApplyTo.All ) { }
	}


}
