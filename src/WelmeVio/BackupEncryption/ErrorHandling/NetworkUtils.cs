using WelmeVio.Logging;
using WelmeVio.SupportedApplications;
using WelmeVio.Win32;
using WelmeVio.IO;

using System;

namespace WelmeVio.BackupEncryption.ErrorHandling
{
	public static class NetworkUtils
	{
		/// <summary>
		/// Returns true for network errors; ERROR_NETNAME_DELETED counts only on UNC paths.
		/// </summary>
		public static bool CheckNetworkError(string path, uint win32Error)
		{
			if (win32Error == (uint)SystemErrorCodes.ERROR_NETNAME_DELETED)
			{
				// Do an extra call in order to reset the cached error code of the SupportedApplications.Security class.
				// If it's not connected then it will return false without an exception.
				if (PathHandler.IsUNCPath(path))
				{
					var uncRootDirectory = PathHandler.GetRootUNCShare(path);
					// A failed refresh is only logged; the error still counts as a network error.
					try
					{
						WelmeVio.BA.GlobalSelections.Security.IsConnected(uncRootDirectory);
					}
					catch (Exception e)
					{
						EventLog.LogError(ErrorLevel.Error, "NetworkUtils", string.Empty, string.Format("SupportedApplications.Security.IsConnected failed for {0}", path), e);
					}
				}
				else
				{
					return false;
				}
			}
			else if (!SystemErrorCodes.IsNetworkError(win32Error))
			{
				return false;
			}

			return true;
		}
	}
}
