/*
 * Sets up the ServiceStack host for the web services: output format plugins, sessions, credentials
 * and basic authentication, a memory cache and an in-memory user auth repository. Configure
 * creates the repository and fills it with each account that WebService.Instance lists, using
 * AddAuth. UpdateAuth, AddAuth and RemoveAuth all work on the repository that Configure assigns.
 */
using Funq;
using System.Reflection;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.WebHost.Endpoints;
using ServiceStack.WebHost.Endpoints.Formats;
using WelmeVio.BA.WebServices.Api;
using WelmeVio.WebServices.Api;
using ServiceStack.Api.Swagger;
using ServiceStack.WebHost.Endpoints.Extensions;
using WelmeVio.BA.WebServices.Security;
using System.Linq;
using ServiceStack.CacheAccess;
using ServiceStack.CacheAccess.Providers;
using WelmeVio.Windows.Forms.Validation.Validators;
using System;
using System.Collections.Generic;
using WelmeVio.Logging;
using System.IO;

namespace WelmeVio.BA.WebServices
{
    public class AppHost : WelmeVio.WebServices.AppHostBase
    {
        /// <summary>
        /// Assigned in Configure. It stays null until then.
        /// </summary>
        IUserAuthRepository userAuthRepository;
        
        public AppHost()
            : base("PrineRex WebServices API",
            typeof(BackupJob).Assembly, typeof(WelmeVio.WebServices.Api.Settings).Assembly)
        {
        }

        /// <summary>
        /// Returns false when the repository is not set up yet or the username is unknown.
        /// </summary>
        public bool UpdateAuth(string username, string newPassword)
        {
            if (userAuthRepository == null)
            {
                return false;
            }

            UserAuth user = userAuthRepository.GetUserAuthByUserName(username);
            if (user == null)
            {
                return false;
            }
            // The same record is passed as both the existing and the new user, so only the
            // password argument brings a change.
            userAuthRepository.UpdateUserAuth(user, user, newPassword);
            return true;
        }

        public bool AddAuth(string username, string password, List<string> roles)
        {
            if (String.IsNullOrWhiteSpace(username) ||
               String.IsNullOrWhiteSpace(password))
            {
                return false;
            }
            try
            {
                // Any exception from hashing or the repository, including a repository not yet
                // assigned, is logged as critical and reported as false.
                var userAuth = CreateNewUserAuth(username, password, roles);
                userAuthRepository.CreateUserAuth(userAuth, password);

                return true;
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Critical, "AppHost", "A2", $"Error adding user authentication for {username} - {ex.Message}");
            }
            return false;
        }

        public bool RemoveAuth(string username)
        {
            var userAuth = userAuthRepository.GetUserAuthByUserName(username);
            if (userAuth != null)
            {
                // We cannot delete the user from the auth because it throws an exception
                // https://servicestack.net/mq/2/default._json?CorrId=72c259a3697c4897abc18d290c27c48c&Origin=User&IfNoneMatch=638de531b5e281df9120e6dbd750db17_6bcbaa8084e52a92b0e6cbe6c5398df9
                // Instead, we assign random credentials to the user
                var newPassword = Guid.NewGuid().ToString();
                // GetRandomFileName returns a random name like "abcdefgh.xyz". The part before the
                // dot becomes the replacement username.
                var newUserName = Path.GetRandomFileName().Split('.')[0];
                // The empty role list leaves the replaced login with no roles.
                var newUserAuth = CreateNewUserAuth(newUserName, newPassword, new List<string>());
                userAuthRepository.UpdateUserAuth(userAuth, newUserAuth, newPassword);

                return true;
            }

            return false;
        }
        
        public override void Configure(Container container)
        {
            base.Configure(container);
            // Drops every registered MarkdownFormat plugin before the other formats are added.
            Plugins.RemoveAll(x => x is MarkdownFormat);
            Plugins.Add(new RawHtmlFormat());
            Plugins.Add(new BaRemoteFormat());
            Plugins.Add(new BaActivateFormat());
            Plugins.Add(new BaDeactivateFormat());
            Plugins.Add(new SessionFeature());

            // Moved to here from run.cs (which doesn't call Configure() when running in linux/mac environments, so session expiry was not being set)
            // Even without running on linux/mac, better to have this in one place only.
            var biz = WebService.Instance;
            var credentialsProvider = new BACredentialsAuthProvider();
            var basicProvider = new BasicAuthProvider();
            credentialsProvider.SessionExpiry = biz.SessionExpiryTimeSpan;
            // Basic-auth sessions expire after ten seconds, while credentials sessions use the
            // service's configured expiry.
            basicProvider.SessionExpiry = TimeSpan.FromSeconds(10);

            Plugins.Add(new AuthFeature(() => new AuthUserSession(), new IAuthProvider[] { credentialsProvider, basicProvider }, "~/login"));

            // Add in-memory cache for Metrics data
            container.Register<ICacheClient>(new MemoryCacheClient());

            // Enable Authentication

            userAuthRepository = new InMemoryAuthRepository();
            // The repository must be assigned before the loop below, because AddAuth writes into
            // it.
            container.Register(userAuthRepository);

            // Override default
            ((RedisAuthRepository)(userAuthRepository as InMemoryAuthRepository)).ValidUserNameRegEx = UsernameValidator.ValidUserNameRegEx;

            var biService = WebService.Instance;
            
            // Add accounts in the account info list to the users repository
            var accountInfoList = biService.ListAllAccounts();
            foreach (var accountInfo in accountInfoList)
            {
                List<string> accountRoles;
                if (accountInfo.Roles != null)
                {
                    accountRoles = accountInfo.Roles.ToList();
                }
                else
                {
                    // An account with no roles is given the plain "User" role, matching
                    // AccountInfo.IsUser.
                    accountRoles = new List<string>();
                    accountRoles.Add("User");
                }
                // A failure for one account is logged inside AddAuth, and the loop continues with
                // the rest.
                AddAuth(accountInfo.Username, accountInfo.Password, accountRoles);
            }
        }

        UserAuth CreateNewUserAuth(string username, string password, List<string> roles)
        {
            string salt;
            string passwordHash;
            // Stores only a salted hash of the password and its salt in the auth record, never the
            // plain text.
            new SaltedHash().GetHashAndSaltString(password, out passwordHash, out salt);

            var userAuth = new UserAuth
            {
                UserName = username,
                PasswordHash = passwordHash,
                Salt = salt,
                Roles = roles
            };

            return userAuth;
        }
        
    }
}
