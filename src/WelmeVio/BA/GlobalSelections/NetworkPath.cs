/*
 * Stores a network share as a persisted setting (UNC path, optional drive letter, logon
 * credentials and a key) and presents it as a network drive through IDriveInfo. The UNCPath setter
 * normalises input, and ServerName and RelativePath split the stored path back into parts.
 * ConfirmAuth checks the path and keeps reopening a credential dialog while authentication fails.
 * EnsureAccessConnectIfNecessary probes access by walking up the path and creating temporary files
 * and directories. If access is missing it reconnects through the Connect and Disconnect helpers
 * over Security, and if it still cannot get access it restores the connection state it found.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.Traverser;
using WelmeVio.UserId;
using WelmeVio.Windows.Forms.Popups;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DriveType = WelmeVio.IO.DriveType;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.GlobalSelections
{
	[ClassSetting(ClassSectionType.Setting)]
	[SettingContext("Dynamic text used when configuring network paths", "MC_tm_set_MND_error.jpg")]
	[Serializable]
	public class NetworkPath : SettingsBase, IDriveInfo
	{
		private string driveLabel = string.Empty;

		[LocalizedSetting]
		private static string lsAuthErrorTitle = "Authorization failure";

		[LocalizedSetting]
		[LocalizedSettingVerification(2)]
		private static string lsAuthErrorText = "Could not authenticate to path: {0}, error received: {1}";

		/// <summary>
		/// The two-argument constructor passes this value as the drive letter when no local mapping
		/// is wanted.
		/// </summary>
		[NonSetting]
		public static string NO_DRIVE_LETTER = string.Empty;

		[LocalizedSetting]
		private static string lsInvalidPath = "UNC path should be of the form \\\\Server\\share\\directory";

		[Setting]
		private string key;

		[Setting]
		private LogonUPD logon;

		[Setting]
		private string uncPath;

		[Setting]
		private string driveLetter;

		[Setting]
		private bool isNetwarePath;

		[Setting]
		private ulong driveTotalSpace;

		public bool IsNetwarePath
		{
			get
			{
				return this.isNetwarePath;
			}
			set
			{
				this.isNetwarePath = value;
			}
		}

		public LogonUPD Logon
		{
			get
			{
				return this.logon;
			}
			set
			{
				this.logon = value;
			}
		}

		public ListViewItem ListViewItem
		{
			get
			{
				// A new item is built on every read, and Tag points back to this instance so a
				// selected row can be mapped to its path; the user-name column is null when logon
				// is null.
				ListViewItem listViewItem = new ListViewItem();
				listViewItem.Text = this.UNCPath;
				listViewItem.SubItems.Add(this.logon?.DomainSpecificUserName);
				listViewItem.Tag = this;
				return listViewItem;
			}
		}

		public string DriveLetter
		{
			get
			{
				return this.driveLetter;
			}
			set
			{
				this.driveLetter = value;
			}
		}

		public string UNCPath
		{
			get
			{
				return this.uncPath;
			}
			set
			{
				// Null or empty input stores an empty string; otherwise a leading \\ is ensured
				// and trailing backslashes are dropped, so "fs01\data\" is stored as
				// "\\fs01\data".
				if (string.IsNullOrEmpty(value))
				{
					this.uncPath = string.Empty;
					return;
				}
				if (!value.StartsWith("\\\\"))
				{
					value = "\\\\" + value;
				}
				this.uncPath = value.TrimEnd(new char[]
				{
					'\\'
				});
			}
		}

		public string Key
		{
			get
			{
				return this.key;
			}
		}

		public string ServerName
		{
			get
			{
				// For "\\fs01\data\backup", Substring(2) gives "fs01\data\backup", the split with
				// a limit of two yields "fs01", and the result is "FS01".
				if (this.uncPath.Length < 2)
				{
					return string.Empty;
				}
				return this.uncPath.Substring(2).Split(new char[]
				{
					'\\'
				}, 2)[0].ToUpper();
			}
		}

		public string RelativePath
		{
			get
			{
				if (this.uncPath.Length < 2)
				{
					return string.Empty;
				}
				// For "\\fs01\data\backup" the trimmed text is "fs01\data\backup", which gives
				// "\data\backup"; a bare "\\fs01" has no further backslash and gives an empty
				// string.
				string trimmedPath = this.uncPath.TrimStart(new char[]
				{
					'\\'
				});
				if (trimmedPath.Contains("\\"))
				{
					return trimmedPath.Substring(trimmedPath.IndexOf("\\"));
				}
				return string.Empty;
			}
		}

		public string DriveLabel
		{
			get
			{
				return this.driveLabel;
			}
			set
			{
				this.driveLabel = value;
			}
		}

		public DriveType DriveType
		{
			get
			{
				return DriveType.Network;
			}
		}

		public ulong DriveTotalSpace
		{
			get
			{
				return this.driveTotalSpace;
			}
			set
			{
				this.driveTotalSpace = value;
			}
		}

		public NetworkPath(string uncPath, string driveLetter, LogonUPD logon)
		{
			// Each call draws a fresh key from GlobalSelections; uncPath must be non-null because
			// TrimEnd is called on it directly.
			this.key = GlobalSelections.Instance.GetNextNetworkPathKey();
			this.UNCPath = uncPath.TrimEnd(new char[]
			{
				'\\'
			});
			this.DriveLetter = driveLetter;
			this.logon = logon;
		}

		public NetworkPath(string uncPath, LogonUPD logon) : this(uncPath, NetworkPath.NO_DRIVE_LETTER, logon)
		{
		}

		public NetworkPath(NetworkPath original) : this(original.UNCPath, original.DriveLetter, new LogonUPD(original.Logon))
		{
			// The chained constructor has already drawn a new key; it is overwritten so the copy
			// carries the original's key, while logon is a separate LogonUPD built from the
			// original.
			this.isNetwarePath = original.isNetwarePath;
			this.key = original.key;
		}

		private NetworkPath()
		{
			// Only logon is initialised here; key, uncPath and driveLetter keep their defaults.
			this.logon = new LogonUPD(true);
		}

		public NetworkPath(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		static NetworkPath()
		{
			LocalizedSettings.Load(typeof(NetworkPath));
		}

		public NetworkPath(string uncPath)
		{
			// Null input becomes an empty path; no key is drawn and logon stays null, which is why
			// the members below read logon through ?.
			this.UNCPath = (uncPath?.TrimEnd(new char[]
			{
				'\\'
			}) ?? "");
		}

		public bool ConfirmAuth(IWin32Window owner)
		{
			// Path-format errors are reported with the fixed invalid-path text and never reach the
			// network.
			if (!this.IsValidUNCPath())
			{
				ErrorPopup.Show(NetworkPath.lsAuthErrorTitle, string.Format(NetworkPath.lsAuthErrorText, this.uncPath, NetworkPath.lsInvalidPath), false);
				return false;
			}
			int errorCode = this.CheckPathValidity();
			// On an authentication error the dialog is offered. OK retries recursively with the
			// new credentials, Cancel gives up, and Ignore keeps the entered credentials and
			// treats the result as success; any other dialog result falls through with the
			// original error code.
			if (this.IsAuthFailure(errorCode))
			{
				UNCAuthFailureForm authFailureForm = new UNCAuthFailureForm(this, Security.GetErrorMessage(errorCode));
				authFailureForm.ShowDialog(owner);
				if (authFailureForm.DialogResult == DialogResult.OK)
				{
					this.logon = authFailureForm.GetLogonUPD();
					return this.ConfirmAuth(owner);
				}
				if (authFailureForm.DialogResult == DialogResult.Cancel)
				{
					return false;
				}
				if (authFailureForm.DialogResult == DialogResult.Ignore)
				{
					this.logon = authFailureForm.GetLogonUPD();
					errorCode = 0;
				}
			}
			// Success (0) and a credential conflict pass; any other code shows an error popup, and
			// the popup's return value becomes the result.
			return errorCode == 0 || errorCode == Win32.SystemErrorCodes.ERROR_SESSION_CREDENTIAL_CONFLICT || ErrorPopup.Show(NetworkPath.lsAuthErrorTitle, string.Format(NetworkPath.lsAuthErrorText, this.uncPath, Security.GetErrorMessage(errorCode)), true, false, owner);
		}

		public bool IsValidUNCPath()
		{
			return PathHandler.IsUNCPath(this.uncPath);
		}

		public int CheckPathValidity()
		{
			// Tests the share with a deviceless connection (null local name) rather than mapping
			// the drive letter.
			return this.NetUse(null, this.uncPath.TrimEnd(new char[]
			{
				'\\'
			}), this.logon?.DomainSpecificUserName, this.logon?.Password);
		}

		public int NetUse()
		{
			int errorCode = this.NetUse(this.driveLetter, this.uncPath, this.logon?.DomainSpecificUserName, this.logon?.Password);
			// If mapping to the drive letter returns 1200, the connection is retried without a
			// local device.
			if (errorCode == 1200)
			{
				errorCode = this.NetUse(null, this.uncPath, this.logon?.DomainSpecificUserName, this.logon?.Password);
			}
			return errorCode;
		}

		public int NetDisconnect()
		{
			// Uses the stored drive letter and does not force the disconnect.
			return this.NetDisconnect(this.driveLetter, this.uncPath, false);
		}

		public AuthenticationResult EnsureAccessConnectIfNecessary(bool ensureWriteAccess, string pathToTest)
		{
			// A read-only request first tries the stricter write check and falls back to a read
			// check only if that fails; a write request goes straight to the write check.
			if (!ensureWriteAccess)
			{
				AuthenticationResult authenticationResult = this.EnsureAccessConnectIfNecessaryHelper(true, pathToTest);
				if (authenticationResult.Success)
				{
					return authenticationResult;
				}
			}
			return this.EnsureAccessConnectIfNecessaryHelper(ensureWriteAccess, pathToTest);
		}

		private AuthenticationResult EnsureAccessConnectIfNecessaryHelper(bool ensureWriteAccess, string pathToTest)
		{
			// The connection and access state before any change decides both whether to reconnect
			// and what to restore on failure.
			bool wasConnected = this.IsConnected("EnsureAccessConnectIfNecessaryHelper", 330);
			bool hasRequiredAccess = this.HasRequiredAccess(ensureWriteAccess, pathToTest, "EnsureAccessConnectIfNecessaryHelper", 331);
			EventLog.LogDebug("EnsureAccessConnectIfNecessary", string.Format("Testing and connecting to {0} (ensureWriteAccess={1}, wasConnected={2}, hasRequiredAccess={3})", new object[]
			{
				pathToTest,
				ensureWriteAccess,
				wasConnected,
				hasRequiredAccess
			}));
			int firstErrorCode = 0;
			if (!wasConnected || !hasRequiredAccess)
			{
				// Up to three force-disconnect and reconnect rounds are made; the first non-zero
				// connect code is kept for the result, and the loop ends early once a connect
				// returns 0 and the share reports connected.
				for (int i = 0; i < 3; i++)
				{
					this.Disconnect(true, "EnsureAccessConnectIfNecessaryHelper", 345);
					int connectResult = this.Connect("EnsureAccessConnectIfNecessaryHelper", 347);
					if (connectResult != 0 && firstErrorCode == 0)
					{
						firstErrorCode = connectResult;
					}
					if (connectResult == 0 && this.IsConnected("EnsureAccessConnectIfNecessaryHelper", 353))
					{
						break;
					}
				}
				if (this.HasRequiredAccess(ensureWriteAccess, pathToTest, "EnsureAccessConnectIfNecessaryHelper", 357))
				{
					hasRequiredAccess = true;
				}
				else
				{
					// If access existed before the reconnect but is gone afterwards, the new
					// connection is dropped, the error is cleared and access is measured again.
					if (hasRequiredAccess)
					{
						this.Disconnect(true, "EnsureAccessConnectIfNecessaryHelper", 363);
						firstErrorCode = 0;
						hasRequiredAccess = this.HasRequiredAccess(ensureWriteAccess, pathToTest, "EnsureAccessConnectIfNecessaryHelper", 365);
					}
				}
			}
			if (hasRequiredAccess)
			{
				// The flag tells the caller whether this call created a connection that was not
				// there before.
				return AuthenticationResult.CreateSuccessfulResult(!wasConnected);
			}
			if (firstErrorCode == 0)
			{
				// A failure with no recorded connect error still yields a non-zero code, the same
				// value Connect and Disconnect return on an exception.
				firstErrorCode = 2;
			}
			// Puts the connection back into the state it was found in.
			if (wasConnected)
			{
				this.Connect("EnsureAccessConnectIfNecessaryHelper", 389);
			}
			else
			{
				this.Disconnect(false, "EnsureAccessConnectIfNecessaryHelper", 394);
			}
			bool isConnected = !wasConnected && this.IsConnected("EnsureAccessConnectIfNecessaryHelper", 397);
			return AuthenticationResult.CreateResult(new int?(firstErrorCode), isConnected);
		}

		private bool TestWriteFileAccess(string pathToTest)
		{
			// Creates a randomly named file with the NP01 prefix, closes it at once, and deletes
			// it in finally whether or not creation worked; delete errors are only logged.
			string path = System.IO.Path.Combine(pathToTest, PathHandler.GetRandomFileName("NP01"));
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
			try
			{
				fileInfo.Create().Close();
				return true;
			}
			catch (Exception ex)
			{
				EventLog.LogError(ErrorLevel.Minor, "TestWriteFileAccess", string.Empty, string.Format("Error creating file \"{0}\" to test write access", path), ex);
			}
			finally
			{
				try
				{
					fileInfo.Delete();
				}
				catch (Exception cleanupEx)
				{
					EventLog.LogError(ErrorLevel.Minor, "TestWriteFileAccess", string.Empty, string.Format("Error deleting file \"{0}\" as part of cleanup", path), cleanupEx);
				}
			}
			return false;
		}

		private bool TestWriteDirectoryAccess(string pathToTest)
		{
			Path path = Path.FromStringPath(System.IO.Path.Combine(pathToTest, PathHandler.GetRandomFileName("NP02")));
			bool result;
			try
			{
				// The result comes from the no-exception create call; the probe directory is
				// removed in finally whatever that result is.
				result = DirectoryEx.CreateDirectoryWithRetryNoException(path.NormalPath);
			}
			catch (Exception ex)
			{
				EventLog.LogError(ErrorLevel.Minor, "TestWriteDirectoryAccess", string.Empty, string.Format("Error creating directory \"{0}\" to test write access", path), ex);
				return false;
			}
			finally
			{
				try
				{
					DirectoryRemover.RemoveDirectory(path);
				}
				catch (Exception cleanupEx)
				{
					EventLog.LogError(ErrorLevel.Minor, "TestWriteDirectoryAccess", string.Empty, string.Format("Error deleting directory \"{0}\" as part of cleanup", path), cleanupEx);
				}
			}
			return result;
		}

		private bool TestWriteAccess(string path)
		{
			// Callers must pass an existing directory; the directory probe runs only if the file
			// probe succeeds.
			if (!Directory.Exists(path))
			{
				throw new ApplicationException(string.Format("Can't TestWriteAccess to a file or to a non-existent dir: {0}", path));
			}
			return this.TestWriteFileAccess(path) && this.TestWriteDirectoryAccess(path);
		}

		public override string ToString()
		{
			return this.UNCPath;
		}

		public static string ToUncPath(string serverName, string relativePath)
		{
			// Returns an empty string if either part is blank; ("\\fs01\", "data\backup\") becomes
			// "\\fs01\data\backup".
			string result = "";
			if (!string.IsNullOrWhiteSpace(serverName) && !string.IsNullOrWhiteSpace(relativePath))
			{
				result = "\\\\" + serverName.Trim(new char[]
				{
					'\\'
				}) + "\\" + relativePath.Trim(new char[]
				{
					'\\'
				});
			}
			return result;
		}

		private bool IsAuthFailure(int errorNumber)
		{
			// Codes listed here lead ConfirmAuth to offer the credential dialog instead of a plain
			// error.
			switch (errorNumber)
			{
			case Win32.SystemErrorCodes.ERROR_ACCESS_DENIED:
			case Win32.SystemErrorCodes.ERROR_INVALID_PASSWORD:
			case 1123:
			case Win32.SystemErrorCodes.ERROR_LOGON_FAILURE:
			case Win32.SystemErrorCodes.ERROR_BAD_USERNAME:
				return true;
			default:
				return false;
			}
		}

		private int NetUse(string localPath, string networkPath, string userName, string password)
		{
			// A null localPath makes a connection with no local device.
			return Security.AddNetConnection(localPath, networkPath.TrimEnd(new char[]
			{
				'\\'
			}), userName, password);
		}

		private int NetDisconnect(string driveLetter, string UNCPath, bool force)
		{
			return Security.RemoveNetConnection(driveLetter, UNCPath.TrimEnd(new char[]
			{
				'\\'
			}), force);
		}

		/// <summary>
		/// Caller name and line are recorded only in the debug log; an exception is logged and
		/// returned as error code 2.
		/// </summary>
		private int Connect([CallerMemberName] string methodName = "<unknown>", [CallerLineNumber] int lineNumber = 0)
		{
			try
			{
				int errorCode = this.NetUse();
				EventLog.LogDebug("Connect", string.Format("{0} returned {1} for {2} (method='{3}', line={4})", new object[]
				{
					"NetUse",
					errorCode,
					this.UNCPath,
					methodName,
					lineNumber
				}));
				return errorCode;
			}
			catch (Exception ex)
			{
				EventLog.LogError(ErrorLevel.Minor, "Connect", string.Empty, string.Format("Error connecting to {0}", this.UNCPath), ex);
			}
			return 2;
		}

		private int Disconnect(bool force = false, [CallerMemberName] string methodName = "<unknown>", [CallerLineNumber] int lineNumber = 0)
		{
			try
			{
				// An empty drive letter is passed, so the connection is removed by UNC path
				// whatever driveLetter holds.
				int errorCode = this.NetDisconnect(string.Empty, this.UNCPath, force);
				EventLog.LogDebug("Connect", string.Format("{0} returned {1} for {2} (method='{3}', line={4})", new object[]
				{
					"NetDisconnect",
					errorCode,
					this.UNCPath,
					methodName,
					lineNumber
				}));
				return errorCode;
			}
			catch (Exception ex)
			{
				EventLog.LogError(ErrorLevel.Minor, "Disconnect", string.Empty, string.Format("Error disconnecting from {0}", this.UNCPath), ex);
			}
			return 2;
		}

		private bool IsConnected([CallerMemberName] string methodName = "<unknown>", [CallerLineNumber] int lineNumber = 0)
		{
			try
			{
				// An exception counts as not connected.
				return Security.IsConnected(this.UNCPath);
			}
			catch (Exception ex)
			{
				EventLog.LogError(ErrorLevel.Minor, "IsConnected", string.Empty, string.Format("Error checking connection to {0} (method='{1}', line={2})", this.UNCPath, methodName, lineNumber), ex);
			}
			return false;
		}

		private bool HasRequiredAccess(bool ensureWriteAccess, string pathToTest, [CallerMemberName] string methodName = "<unknown>", [CallerLineNumber] int lineNumber = 0)
		{
			// Walks from pathToTest toward the root, at most one step per path segment. An
			// existing directory that passes the check returns true. A missing directory ends a
			// read check with false, but a write check moves on to the parent, so a target that
			// does not exist yet is judged by its nearest existing ancestor. For "\\fs01\data\new"
			// with "new" missing, a write check next tests "\\fs01\data\".
			bool wasConnected = this.IsConnected("HasRequiredAccess", 622);
			string[] pathSegments = pathToTest.Split(new char[]
			{
				System.IO.Path.DirectorySeparatorChar,
				System.IO.Path.AltDirectorySeparatorChar
			}, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < pathSegments.Length; i++)
			{
				EventLog.LogDebug("HasRequiredAccess", string.Format("Troubleshooting assist: Connected to {0} = {1} (method='{2}', line={3})", new object[]
				{
					pathToTest,
					wasConnected,
					methodName,
					lineNumber
				}));
				if (Directory.Exists(pathToTest))
				{
					bool hasAccess = !ensureWriteAccess || this.TestWriteAccess(pathToTest);
					string accessWording = hasAccess ? "Has" : "Does not have";
					EventLog.LogDebug("HasRequiredAccess", string.Format("{0} required access to {1} (ensureWriteAccess={2}, method='{3}', line={4})", new object[]
					{
						accessWording,
						pathToTest,
						ensureWriteAccess,
						methodName,
						lineNumber
					}));
					if (hasAccess)
					{
						return true;
					}
				}
				else
				{
					EventLog.LogDebug("HasRequiredAccess", string.Format("No read access to {0} (method='{1}', line={2})", pathToTest, methodName, lineNumber));
					if (!ensureWriteAccess)
					{
						return false;
					}
				}
				// If the parent resolves to the same path, the root has been reached and the check
				// fails.
				if (string.Equals(pathToTest, System.IO.Path.GetFullPath(System.IO.Path.Combine(pathToTest, "..\\")), StringComparison.InvariantCultureIgnoreCase))
				{
					return false;
				}
				pathToTest = System.IO.Path.GetFullPath(System.IO.Path.Combine(pathToTest, "..\\"));
			}
			// Reached only when every segment has been stepped through without an answer.
			throw new Exception(string.Format("HasRequiredAccess: cannot test {0}", pathToTest));
		}
	}
}
