// Stands in for ServiceStack v3 (ServiceStack.ServiceInterface; no package registry serves v3 here):
// the service base class, the response status DTO, the request filter attributes that demand a
// login or roles, and the session store, as the web service parts (050, 052) use them.
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.CacheAccess;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.WebHost.Endpoints;

namespace ServiceStack.ServiceInterface.ServiceModel
{
	/// <summary>Error details carried in a response DTO.</summary>
	public class ResponseStatus
	{
		public ResponseStatus() { }
		public ResponseStatus(string errorCode) : this(errorCode, errorCode) { }
		public ResponseStatus(string errorCode, string message)
		{
			ErrorCode = errorCode;
			Message = message;
		}
		public string ErrorCode { get; set; }
		public string Message { get; set; }
		public string StackTrace { get; set; }
		public List<ResponseError> Errors { get; set; }
	}

	/// <summary>One field's error within a ResponseStatus.</summary>
	public class ResponseError
	{
		public string ErrorCode { get; set; }
		public string FieldName { get; set; }
		public string Message { get; set; }
	}

	public interface IHasResponseStatus
	{
		ResponseStatus ResponseStatus { get; set; }
	}
}

namespace ServiceStack.ServiceInterface
{
	/// <summary>
	/// Base of the services: the endpoint sets the request context before it calls the verb method.
	/// </summary>
	public abstract class Service : IService, IResolver
	{
		public IRequestContext RequestContext { get; set; }
		public IHttpRequest Request { get { return RequestContext == null ? null : RequestContext.HttpRequest; } }
		public IHttpResponse Response { get { return RequestContext == null ? null : RequestContext.HttpResponse; } }

		public ServiceStack.ServiceInterface.Auth.IAuthSession GetSession(bool reload = false)
		{
			return Request.GetSession(reload);
		}

		public virtual T TryResolve<T>()
		{
			return Request != null ? Request.TryResolve<T>() : ServiceStack.WebHost.Endpoints.Support.HttpListenerBase.Instance.TryResolve<T>();
		}
	}

	/// <summary>A filter run on the request DTO before its service; lower Priority runs first.</summary>
	public abstract class RequestFilterAttribute : Attribute
	{
		protected RequestFilterAttribute() : this(ApplyTo.All) { }
		protected RequestFilterAttribute(ApplyTo applyTo)
		{
			ApplyTo = applyTo;
		}
		public ApplyTo ApplyTo { get; set; }
		public int Priority { get; set; }
		public abstract void Execute(IHttpRequest req, IHttpResponse res, object requestDto);
	}

	/// <summary>
	/// Refuses the request (401) unless its session is logged in; a request carrying HTTP Basic
	/// credentials is logged in on the way by the basic provider. A browser asking for HTML is sent
	/// to the login page that AuthFeature names.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public class AuthenticateAttribute : RequestFilterAttribute
	{
		public AuthenticateAttribute() : this(ApplyTo.All) { }
		public AuthenticateAttribute(ApplyTo applyTo) : base(applyTo)
		{
			Priority = -100;
		}

		public override void Execute(IHttpRequest req, IHttpResponse res, object requestDto)
		{
			if (AuthService.AuthProviders == null)
			{
				throw new InvalidOperationException("The AuthService must be initialized (AuthFeature) to use an authenticate attribute");
			}
			AuthenticateIfBasicAuth(req, res);

			var session = req.GetSession();
			if (session != null && session.IsAuthenticated) return;

			if (req.ResponseContentType == "text/html" && !string.IsNullOrEmpty(AuthService.HtmlRedirect))
			{
				var url = AuthService.HtmlRedirect.TrimStart('~');
				res.Redirect(url + (url.Contains("?") ? "&" : "?") + "redirect=" + Uri.EscapeDataString(req.PathInfo));
				res.EndServiceStackRequest();
				return;
			}
			res.StatusCode = 401;
			res.StatusDescription = "Unauthorized";
			res.AddHeader("WWW-Authenticate", "Basic realm=\"" + AuthService.Realm + "\"");
			res.EndServiceStackRequest();
		}

		/// <summary>Logs the session in from an Authorization: Basic header, if there is one and a basic provider.</summary>
		public static void AuthenticateIfBasicAuth(IHttpRequest req, IHttpResponse res)
		{
			var credentials = BasicAuthProvider.GetBasicAuthUserAndPassword(req);
			if (credentials == null) return;
			var provider = AuthService.AuthProviders.OfType<BasicAuthProvider>().FirstOrDefault();
			if (provider == null) return;
			provider.Login(req, credentials.Item1, credentials.Item2);
		}
	}

	/// <summary>
	/// Refuses (403) a request whose session does not carry the roles as the attribute asks.
	/// </summary>
	public abstract class RoleAttributeBase : RequestFilterAttribute
	{
		protected RoleAttributeBase(ApplyTo applyTo, string[] roles) : base(applyTo)
		{
			RequiredRoles = roles.ToList();
			Priority = -99;
		}
		public List<string> RequiredRoles { get; set; }

		protected abstract bool HasRoles(IAuthSession session);

		public override void Execute(IHttpRequest req, IHttpResponse res, object requestDto)
		{
			AuthenticateAttribute.AuthenticateIfBasicAuth(req, res);
			var session = req.GetSession();
			if (session != null && HasRoles(session)) return;
			res.StatusCode = 403;
			res.StatusDescription = "Invalid Role";
			res.EndServiceStackRequest();
		}
	}

	/// <summary>Refuses (403) a request whose session lacks any of the roles.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
	public class RequiredRoleAttribute : RoleAttributeBase
	{
		public RequiredRoleAttribute(params string[] roles) : this(ApplyTo.All, roles) { }
		public RequiredRoleAttribute(ApplyTo applyTo, params string[] roles) : base(applyTo, roles) { }

		protected override bool HasRoles(IAuthSession session)
		{
			return RequiredRoles.All(session.HasRole);
		}
	}

	/// <summary>Refuses (403) a request whose session has none of the roles.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
	public class RequiresAnyRoleAttribute : RoleAttributeBase
	{
		public RequiresAnyRoleAttribute(params string[] roles) : this(ApplyTo.All, roles) { }
		public RequiresAnyRoleAttribute(ApplyTo applyTo, params string[] roles) : base(applyTo, roles) { }

		protected override bool HasRoles(IAuthSession session)
		{
			return RequiredRoles.Any(session.HasRole);
		}
	}

	/// <summary>
	/// Sessions: each client gets an "ss-id" cookie; its session lives in the cache client under
	/// "urn:iauthsession:{id}".
	/// </summary>
	public class SessionFeature : IPlugin
	{
		public const string SessionId = "ss-id";
		internal const string SessionItemKey = "__session";

		public static TimeSpan SessionExpiry = TimeSpan.FromDays(14);

		public void Register(IAppHost appHost)
		{
			appHost.RequestFilters.Add((req, res, dto) =>
			{
				if (!req.Cookies.ContainsKey(SessionId))
				{
					res.AddHeader("Set-Cookie", string.Format("{0}={1}; path=/; HttpOnly", SessionId, req.GetSessionId()));
				}
			});
		}

		public static string GetSessionKey(string sessionId)
		{
			return sessionId == null ? null : "urn:iauthsession:" + sessionId;
		}

		public static string CreateSessionId()
		{
			return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}
	}

	public static class SessionExtensions
	{
		/// <summary>The request's session id: its "ss-id" cookie, else one made for this request.</summary>
		public static string GetSessionId(this IHttpRequest req)
		{
			System.Net.Cookie cookie;
			if (req.Cookies.TryGetValue(SessionFeature.SessionId, out cookie) && !string.IsNullOrEmpty(cookie.Value))
			{
				return cookie.Value;
			}
			object id;
			if (!req.Items.TryGetValue(SessionFeature.SessionId, out id))
			{
				req.Items[SessionFeature.SessionId] = id = SessionFeature.CreateSessionId();
			}
			return (string)id;
		}

		/// <summary>The request's session from the cache (a new one when there is none yet).</summary>
		public static IAuthSession GetSession(this IHttpRequest req, bool reload = false)
		{
			object held;
			if (!reload && req.Items.TryGetValue(SessionFeature.SessionItemKey, out held)) return (IAuthSession)held;

			var key = SessionFeature.GetSessionKey(req.GetSessionId());
			var session = req.GetCacheClient().Get<IAuthSession>(key);
			if (session == null)
			{
				session = AuthService.CreateSession();
				session.Id = req.GetSessionId();
			}
			req.Items[SessionFeature.SessionItemKey] = session;
			return session;
		}

		public static void SaveSession(this IHttpRequest req, IAuthSession session, TimeSpan? expiresIn = null)
		{
			session.Id = req.GetSessionId();
			req.Items[SessionFeature.SessionItemKey] = session;
			req.GetCacheClient().Set(SessionFeature.GetSessionKey(session.Id), session, expiresIn ?? SessionFeature.SessionExpiry);
		}

		public static void RemoveSession(this IHttpRequest req)
		{
			req.Items.Remove(SessionFeature.SessionItemKey);
			req.GetCacheClient().Remove(SessionFeature.GetSessionKey(req.GetSessionId()));
		}
	}

	public static class ResolverExtensions
	{
		/// <summary>The registered cache client (the host registers a memory cache when Configure registers none).</summary>
		public static ICacheClient GetCacheClient(this IResolver resolver)
		{
			return resolver.TryResolve<ICacheClient>();
		}
	}
}
