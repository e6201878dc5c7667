using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace WelmeVio.HyperV
{
	public static partial class HyperVHelper
	{
		/// <summary>
		/// The account that stands for whoever creates an object under a folder.
		/// </summary>
		public const string AccountName_CREATOR_OWNER = "CREATOR OWNER";

		/// <summary>
		/// Gives the account full control of the file or folder (a folder passes it on to what it
		/// holds); false where the account is unknown or the access list can't be changed.
		/// </summary>
		public static bool GrantFullControl(string path, string accountName)
		{
			try
			{
				var account = new NTAccount(accountName);
				if (Directory.Exists(path))
				{
					DirectorySecurity security = Directory.GetAccessControl(path);
					security.AddAccessRule(new FileSystemAccessRule(account, FileSystemRights.FullControl,
						InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
					Directory.SetAccessControl(path, security);
				}
				else
				{
					FileSecurity security = File.GetAccessControl(path);
					security.AddAccessRule(new FileSystemAccessRule(account, FileSystemRights.FullControl, AccessControlType.Allow));
					File.SetAccessControl(path, security);
				}
				return true;
			}
			catch (IdentityNotMappedException) { return false; }
			catch (PrivilegeNotHeldException) { return false; }
			catch (System.UnauthorizedAccessException) { return false; }
		}

		/// <summary>
		/// Takes every access rule of the account off the file or folder; false where the account
		/// is unknown or the access list can't be changed.
		/// </summary>
		public static bool RemoveAllAccess(string path, string accountName)
		{
			try
			{
				var account = new NTAccount(accountName);
				if (Directory.Exists(path))
				{
					DirectorySecurity security = Directory.GetAccessControl(path);
					security.PurgeAccessRules(account);
					Directory.SetAccessControl(path, security);
				}
				else
				{
					FileSecurity security = File.GetAccessControl(path);
					security.PurgeAccessRules(account);
					File.SetAccessControl(path, security);
				}
				return true;
			}
			catch (IdentityNotMappedException) { return false; }
			catch (PrivilegeNotHeldException) { return false; }
			catch (System.UnauthorizedAccessException) { return false; }
		}
	}
}
