// Stands in for ServiceStack v3 (ServiceStack.ServiceInterface.Auth; no package registry serves v3
// here): logins by user name and password (a credentials POST to /auth/credentials, or HTTP Basic on
// any request), the session a login fills, and the user repository with salted password hashes,
// as the web service parts (050, 052) use them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.WebHost.Endpoints;

namespace ServiceStack.ServiceInterface.Auth
{
	public interface IAuthSession
	{
		string Id { get; set; }
		string UserAuthId { get; set; }
		string UserName { get; set; }
		bool IsAuthenticated { get; set; }
		List<string> Roles { get; set; }
		DateTime CreatedAt { get; set; }
		DateTime LastModified { get; set; }
		bool HasRole(string role);
	}

	[Serializable]
	public class AuthUserSession : IAuthSession
	{
		public AuthUserSession()
		{
			Roles = new List<string>();
			CreatedAt = LastModified = DateTime.UtcNow;
		}
		public string Id { get; set; }
		public string UserAuthId { get; set; }
		public string UserName { get; set; }
		public bool IsAuthenticated { get; set; }
		public List<string> Roles { get; set; }
		public DateTime CreatedAt { get; set; }
		public DateTime LastModified { get; set; }

		public virtual bool HasRole(string role)
		{
			return Roles != null && Roles.Contains(role);
		}
	}

	public static class AuthSessionExtensions
	{
		/// <summary>Refreshes the session's roles from the user repository (the registered one when none is given).</summary>
		public static void UpdateFromUserAuthRepo(this IAuthSession session, IHttpRequest req, IUserAuthRepository userAuthRepo = null)
		{
			if (session == null || string.IsNullOrEmpty(session.UserName)) return;
			userAuthRepo = userAuthRepo ?? req.TryResolve<IUserAuthRepository>();
			if (userAuthRepo == null) return;
			var userAuth = userAuthRepo.GetUserAuthByUserName(session.UserName);
			if (userAuth == null) return;
			session.Roles = new List<string>(userAuth.Roles ?? new List<string>());
		}
	}

	public class UserAuth
	{
		public UserAuth()
		{
			Roles = new List<string>();
			Permissions = new List<string>();
		}
		public int Id { get; set; }
		public string UserName { get; set; }
		public string Email { get; set; }
		public string PasswordHash { get; set; }
		public string Salt { get; set; }
		public List<string> Roles { get; set; }
		public List<string> Permissions { get; set; }
		public DateTime CreatedDate { get; set; }
		public DateTime ModifiedDate { get; set; }
	}

	public interface IUserAuthRepository
	{
		UserAuth CreateUserAuth(UserAuth newUser, string password);
		UserAuth UpdateUserAuth(UserAuth existingUser, UserAuth newUser, string password);
		UserAuth GetUserAuthByUserName(string userNameOrEmail);
		bool TryAuthenticate(string userName, string password, out UserAuth userAuth);
	}

	/// <summary>Password hashes: SHA-256 over the password and a random salt, both Base64.</summary>
	public class SaltedHash
	{
		public void GetHashAndSaltString(string data, out string hash, out string salt)
		{
			var saltBytes = new byte[8];
			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetNonZeroBytes(saltBytes);
			}
			salt = Convert.ToBase64String(saltBytes);
			hash = ComputeHash(data, saltBytes);
		}

		public bool VerifyHashString(string data, string hash, string salt)
		{
			return hash == ComputeHash(data, Convert.FromBase64String(salt));
		}

		static string ComputeHash(string data, byte[] salt)
		{
			var bytes = Encoding.UTF8.GetBytes(data);
			using (var sha = SHA256.Create())
			{
				return Convert.ToBase64String(sha.ComputeHash(bytes.Concat(salt).ToArray()));
			}
		}
	}

	/// <summary>
	/// The user repository: users by id and by name (without case). Here the store is the process's
	/// memory (InMemoryAuthRepository); names must match ValidUserNameRegEx.
	/// </summary>
	public class RedisAuthRepository : IUserAuthRepository
	{
		readonly object sync = new object();
		readonly Dictionary<int, UserAuth> users = new Dictionary<int, UserAuth>();
		int lastId;

		public Regex ValidUserNameRegEx = new Regex(@"^(?=.{3,15}$)([A-Za-z0-9][._-]?)*$", RegexOptions.Compiled);

		void ValidateNewUser(UserAuth newUser, string password)
		{
			if (string.IsNullOrEmpty(newUser.UserName)) throw new ArgumentNullException("UserName");
			if (string.IsNullOrEmpty(password)) throw new ArgumentNullException("Password");
			if (!ValidUserNameRegEx.IsMatch(newUser.UserName)) throw new ArgumentException("UserName contains invalid characters", "UserName");
		}

		void SetPassword(UserAuth user, string password)
		{
			string hash, salt;
			new SaltedHash().GetHashAndSaltString(password, out hash, out salt);
			user.PasswordHash = hash;
			user.Salt = salt;
		}

		public UserAuth CreateUserAuth(UserAuth newUser, string password)
		{
			ValidateNewUser(newUser, password);
			lock (sync)
			{
				if (GetUserAuthByUserName(newUser.UserName) != null)
				{
					throw new ArgumentException("User " + newUser.UserName + " already exists");
				}
				SetPassword(newUser, password);
				newUser.Id = ++lastId;
				newUser.CreatedDate = newUser.ModifiedDate = DateTime.UtcNow;
				users[newUser.Id] = newUser;
				return newUser;
			}
		}

		public UserAuth UpdateUserAuth(UserAuth existingUser, UserAuth newUser, string password)
		{
			ValidateNewUser(newUser, password);
			lock (sync)
			{
				var other = GetUserAuthByUserName(newUser.UserName);
				if (other != null && other.Id != existingUser.Id)
				{
					throw new ArgumentException("User " + newUser.UserName + " already exists");
				}
				SetPassword(newUser, password);
				newUser.Id = existingUser.Id;
				newUser.CreatedDate = existingUser.CreatedDate;
				newUser.ModifiedDate = DateTime.UtcNow;
				users[newUser.Id] = newUser;
				return newUser;
			}
		}

		public UserAuth GetUserAuthByUserName(string userNameOrEmail)
		{
			if (userNameOrEmail == null) return null;
			lock (sync)
			{
				return users.Values.FirstOrDefault(u => string.Equals(u.UserName, userNameOrEmail, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(u.Email, userNameOrEmail, StringComparison.OrdinalIgnoreCase));
			}
		}

		public bool TryAuthenticate(string userName, string password, out UserAuth userAuth)
		{
			userAuth = GetUserAuthByUserName(userName);
			if (userAuth != null && password != null && new SaltedHash().VerifyHashString(password, userAuth.PasswordHash, userAuth.Salt))
			{
				return true;
			}
			userAuth = null;
			return false;
		}
	}

	public class InMemoryAuthRepository : RedisAuthRepository { }

	public interface IAuthProvider
	{
		string Provider { get; }
		TimeSpan? SessionExpiry { get; set; }
	}

	/// <summary>Logs a session in by user name and password checked against the user repository.</summary>
	public class CredentialsAuthProvider : IAuthProvider
	{
		public const string Name = "credentials";

		public virtual string Provider { get { return Name; } }
		public TimeSpan? SessionExpiry { get; set; }

		public virtual bool TryAuthenticate(IHttpRequest req, string userName, string password, out UserAuth userAuth)
		{
			var repository = req.TryResolve<IUserAuthRepository>();
			userAuth = null;
			return repository != null && repository.TryAuthenticate(userName, password, out userAuth);
		}

		/// <summary>Fills and saves the request's session on a good login; false otherwise.</summary>
		public bool Login(IHttpRequest req, string userName, string password)
		{
			UserAuth userAuth;
			if (!TryAuthenticate(req, userName, password, out userAuth)) return false;
			var session = req.GetSession();
			session.IsAuthenticated = true;
			session.UserName = userAuth.UserName;
			session.UserAuthId = userAuth.Id.ToString();
			session.Roles = new List<string>(userAuth.Roles ?? new List<string>());
			session.LastModified = DateTime.UtcNow;
			req.SaveSession(session, SessionExpiry);
			return true;
		}
	}

	/// <summary>HTTP Basic: the credentials come in the Authorization header of each request.</summary>
	public class BasicAuthProvider : CredentialsAuthProvider
	{
		public new const string Name = "basic";

		public override string Provider { get { return Name; } }

		public static Tuple<string, string> GetBasicAuthUserAndPassword(IHttpRequest req)
		{
			var header = req.Headers["Authorization"];
			if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
			string decoded;
			try
			{
				decoded = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
			}
			catch (FormatException)
			{
				return null;
			}
			var colon = decoded.IndexOf(':');
			return colon < 0 ? null : Tuple.Create(decoded.Substring(0, colon), decoded.Substring(colon + 1));
		}
	}

	/// <summary>The login request: POST /auth/{provider} with UserName and Password; /auth/logout ends the session.</summary>
	public class Auth : IReturn<AuthResponse>
	{
		public string provider { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public bool? RememberMe { get; set; }
	}

	public class AuthResponse : IHasResponseStatus
	{
		public string SessionId { get; set; }
		public string UserName { get; set; }
		public ResponseStatus ResponseStatus { get; set; }
	}

	public class AuthService : Service
	{
		public const string LogoutAction = "logout";

		public static IAuthProvider[] AuthProviders;
		public static string HtmlRedirect;
		public static string Realm = "/auth";
		static Func<IAuthSession> sessionFactory = () => new AuthUserSession();

		public static void Init(Func<IAuthSession> sessionFactory, params IAuthProvider[] authProviders)
		{
			AuthService.sessionFactory = sessionFactory ?? (() => new AuthUserSession());
			AuthProviders = authProviders;
		}

		public static IAuthSession CreateSession()
		{
			return sessionFactory();
		}

		public object Get(Auth request)
		{
			return Post(request);
		}

		public object Post(Auth request)
		{
			var providerName = string.IsNullOrEmpty(request.provider) ? CredentialsAuthProvider.Name : request.provider;
			if (string.Equals(providerName, LogoutAction, StringComparison.OrdinalIgnoreCase))
			{
				Request.RemoveSession();
				return new AuthResponse();
			}
			var provider = AuthProviders.OfType<CredentialsAuthProvider>()
				.FirstOrDefault(p => string.Equals(p.Provider, providerName, StringComparison.OrdinalIgnoreCase));
			if (provider == null)
			{
				throw new HttpError(System.Net.HttpStatusCode.NotFound, "No configuration was added for OAuth provider '" + providerName + "'");
			}
			if (!provider.Login(Request, request.UserName, request.Password))
			{
				throw new HttpError(System.Net.HttpStatusCode.Unauthorized, "Invalid UserName or Password");
			}
			return new AuthResponse { SessionId = Request.GetSessionId(), UserName = request.UserName };
		}
	}

	/// <summary>Turns logins on: the providers, the session type, the login page for browsers, and the /auth service.</summary>
	public class AuthFeature : IPlugin
	{
		readonly Func<IAuthSession> sessionFactory;
		readonly IAuthProvider[] authProviders;

		public AuthFeature(Func<IAuthSession> sessionFactory, IAuthProvider[] authProviders, string htmlRedirect = "~/login")
		{
			this.sessionFactory = sessionFactory;
			this.authProviders = authProviders;
			HtmlRedirect = htmlRedirect;
		}

		public string HtmlRedirect { get; set; }

		public void Register(IAppHost appHost)
		{
			AuthService.Init(sessionFactory, authProviders);
			AuthService.HtmlRedirect = HtmlRedirect;
			appHost.RegisterService(typeof(AuthService), "/auth", "/auth/{provider}");
			if (!appHost.Plugins.Any(p => p is SessionFeature))
			{
				new SessionFeature().Register(appHost);
			}
		}
	}
}
