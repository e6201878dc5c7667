/*
 * Implements the account endpoints on top of the shared WebService.Instance, turning each
 * AccountRequest verb into a lookup, add, update or removal. It raises HTTP 404 for missing
 * accounts, 409 for name or email clashes and 401 for a wrong old password. Every returned account
 * passes through MkAccount, which also builds the site summary through ListSites, and
 * AccountsService reuses MkAccount for the full listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.Logging;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.Common.Web;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Text;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	internal class AccountService : RestServiceBase<AccountRequest, AccountResponse>
	{
		/// <summary>
		/// These are the message and label texts. The static constructor hands this type to
		/// LocalizedSettings.Load, and it runs once before any handler uses them.
		/// </summary>
		[LocalizedSetting]
		static string lsIncorrectPassword="Incorrect password", lsDuplicateUsername="Duplicate username or account name",
		              lsEmailMustBeDifferent="This email address already exists",
		              lsUsernameMustBeDifferentToAdminName="Account username must be different to administrator username",
					  lsAccountNotFound="Account not found", lsAllSites="All sites", lsNone="None";

		static AccountService()
		{
			LocalizedSettings.Load(typeof(AccountService));
		}

		protected override AccountResponse ProcessGet(AccountRequest request)
		{
			var service=WebService.Instance;
			// The lookups return sequences that are used as zero-or-one results, and the first
			// match returns at once.
			foreach(var ai in service.LookupAccount(Id<AccountInfo>.FromGuid(request.AccountId)))
			{
				return new AccountResponse { Account=MkAccount(ai, service) };
			}
			if(!string.IsNullOrEmpty(request.Username)) foreach(var ai in service.LookupAccount(request.Username))
			{
				return new AccountResponse { Account=MkAccount(ai, service) };
			}
			throw HttpError.NotFound(lsAccountNotFound);
		}

		protected override AccountResponse ProcessPost(AccountRequest request)
		{
			var service=WebService.Instance;
			// The checks run in order, so a name equal to the service's own Username is reported
			// before a duplicate account name, and both come before an email clash.
			if(request.Username==service.Username)
			{
				throw HttpError.Conflict(lsUsernameMustBeDifferentToAdminName);
			}
			if(service.ListAllAccounts().Any(ai => ai.Username==request.Username))
			{
				throw HttpError.Conflict(lsDuplicateUsername);
			}
			if(CheckEmailAlreadyExists(request.Email))
			{
				throw HttpError.Conflict(lsEmailMustBeDifferent);
			}
			if(request.Roles==null||!request.Roles.Any())
			{
				request.Roles=new string[]{"User"}.ToList();
			}
			// Roles are written back onto the request before AddAccount, so the defaulted User
			// role is stored.
			var newAccount=service.AddAccount(request);
			return new AccountResponse { Account=MkAccount(newAccount, service) };
		}

		protected override AccountResponse ProcessDelete(AccountRequest request)
		{
			var service=WebService.Instance;
			service.RemoveAccount(Id<AccountInfo>.FromGuid(request.AccountId), request.Username);
			return new AccountResponse();
		}

		protected override AccountResponse ProcessPut(AccountRequest request)
		{
			var service=WebService.Instance;
			// Every account found by Username must match OldPassword. If no account is found, the
			// check passes silently.
			if(request.OldPassword!=null) foreach(var ai in service.LookupAccount(request.Username))
			{
				if(request.OldPassword!=ai.Password)
				{
					throw HttpError.Unauthorized(lsIncorrectPassword);
				}
			}
			// The clash check runs only when the email differs from the account's current one, so
			// resubmitting your own address succeeds. A null email skips both checks.
			if(!IsEmailMatched(request.Username, request.Email))
			{
				if(CheckEmailAlreadyExists(request.Email))
				{
					throw HttpError.Conflict(lsEmailMustBeDifferent);
				}
			}
			foreach(var updated in service.UpdateAccount(request))
			{
				return new AccountResponse { Account=MkAccount(updated, service) };
			}
			throw HttpError.NotFound(lsAccountNotFound);
		}

		public static Account MkAccount(AccountInfo accountInfo, WebService webService)
		{
			// Name is filled from Username, Password is blanked, and null role or site collections
			// become empty lists.
			var result=new Account {
				Name=accountInfo.Username,
				Username=accountInfo.Username,
				Password=null,
				AccountId=(Guid)accountInfo.Id,
				Comment=accountInfo.Comment,
				Roles=accountInfo.Roles==null ? new List<string>() : accountInfo.Roles.ToList(),
				PermittedSites=accountInfo.PermittedSites==null ? new List<string>() : accountInfo.PermittedSites.ToList(),
				AllSitesPermitted=accountInfo.AllSitesPermitted,
				PermittedSiteListing=ListSites(accountInfo.AllSitesPermitted, accountInfo.PermittedSites, webService, accountInfo.IsSuperuser),
				Email=accountInfo.Email
			};
			return result.InjectSelfLink();
		}

		public static Link Link(Id<AccountInfo> accountId)
		{
			return new AccountRequest { AccountId=(Guid)accountId }.GetLink();
		}

		private static string ListSites(bool allSites, IEnumerable<string> siteIds, WebService webService, bool isSuperuser)
		{
			// Superusers and all-sites accounts give (All sites), and a null site list gives the
			// bracketed unknown text. Otherwise each id that parses and resolves adds its site
			// name, quoted if it contains a comma, so unresolved ids are dropped.
			bool allSitesPermitted=allSites || isSuperuser;
			if(allSitesPermitted)
			{
				return Bracketise(lsAllSites);
			}
			if(siteIds==null)
			{
				return Bracketise(Text.CommonStrings.Unknown);
			}
			var values=new List<string>();
			foreach(string k in siteIds)
			{
				foreach(SiteId siteId in SiteId.TryFromString(k)) foreach(SiteInfo si in webService.LookupSite(siteId))
				{
					values.Add(si.SiteName.ToString().QuoteIfStringContainsSeparator(','));
				}
			}
			var result=String.Join(", ", values);
			if(result.IsNullOrWhiteSpace())
			{
				return Bracketise(lsNone);
			}
			// Long listings are capped: a 200-character result keeps its first 159 characters plus
			// ..., which makes 162 characters in all.
			if(result.Length>160)
			{
				result=result.Remove(159)+"...";
			}
			return result;
		}

		private static string Bracketise(string s)
		{
			return String.Format("({0})", s);
		}

		private bool CheckEmailAlreadyExists(string email)
		{
			if(email==null)
			{
				return false;
			}
			return WebService.Instance.ListAllAccounts().Any(ai => WelmeVio.Text.StringHelper.EqualWithCurrentCultureIgnoringCase(email, ai.Email));
		}

		private bool IsEmailMatched(string username, string newEmail)
		{
			if(newEmail==null)
			{
				return false;
			}
			foreach(var ai in WebService.Instance.LookupAccount(username))
			{
				return WelmeVio.Text.StringHelper.EqualWithCurrentCultureIgnoringCase(newEmail, ai.Email);
			}
			return false;
		}
	}

}
