/*
 * Manages the ssh key pair kept under the data path's .ssh folder. It finds the existing key
 * files, preferring the current names over the legacy ones, and can delete them. It makes a new
 * pair by running the package's key generator and waiting for it to finish. The static constructor
 * loads the static settings, including the generator's argument template, under a lock, and saves
 * them once on first use. The getters throw NoKeyGeneratedException when no key file is found,
 * except GetPrivateKeyFilePath, which always returns a path.
 */
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Text;
using System;
using System.Diagnostics;
using System.IO;
namespace WelmeVio.Rsync
{
	[Serializable]
	public class PPKey
	{
		/// <summary>
		/// Once this is true and loaded from the stored settings, the static constructor stops
		/// saving them.
		/// </summary>
		[StaticSetting]
		private static bool saved;

		/// <summary>
		/// The {0} placeholder becomes the private key's full path. The default asks for a 4096-bit
		/// RSA key with an empty passphrase.
		/// </summary>
		[StaticSetting]
		private static string ssSSHKeyGenCommandLine = "-t rsa -b 4096 -N \"\" -f \"{0}\"";

		[NonSetting]
		private static object lockMe;

		private RsyncPackage rSyncPackage;

		private string keyDestinationLocation = BasicPreferences.GetInstance().DataPath + "\\.ssh\\";

		/// <summary>
		/// The legacy names are checked only when the current file is missing, and a legacy private
		/// key always leads to a new pair being generated.
		/// </summary>
		private string legacyKeyGenerationName = "ba_id_dsa";

		private string legacyPublicKeyName = "ba_id_dsa.pub";

		private string keyGenerationName = "ba_id";

		private string publicKeyName = "ba_id.pub";

		private string knownHostsName = "known_hosts";

		static PPKey()
		{
			lockMe = new object();
			// The settings are loaded and, on first run, saved inside one lock, so the saved flag
			// is read and written together.
			lock (lockMe)
			{
				StaticSettings.Load(typeof(PPKey));
				if (!saved)
				{
					saved = true;
					StaticSettings.Save(typeof(PPKey));
				}
			}
		}

		public PPKey()
		{
			this.rSyncPackage = new RsyncPackage();
		}

		public PPKey(RsyncPackage package)
		{
			this.rSyncPackage = package;
		}

		public bool GenerateNewKeyPair()
		{
			return this.GenerateNewKeyPair(false);
		}

		public bool GenerateNewKeyPair(bool overwriteExistingKeys)
		{
			if (!overwriteExistingKeys)
			{
				bool isLegacy;
				bool privateExists = this.CheckForExistingPrivateKeyFile(out isLegacy);
				bool publicExists = this.CheckForExistingPublicKeyFile();
				// Existing keys are kept only when both files exist and the private key has the
				// current name. For example, if only ba_id.pub exists, or both legacy files exist,
				// the keys are deleted and a new pair is made.
				if (privateExists & publicExists && !isLegacy)
				{
					return true;
				}
				if (publicExists | privateExists)
				{
					this.DeleteExistingKeys();
				}
			}
			else
			{
				this.DeleteExistingKeys();
			}
			// By this point any existing keys have already been deleted, so returning false here
			// leaves no key pair at all.
			if (!this.EnsureOKPackage())
			{
				return false;
			}
			DirectoryInfo directoryInfo = new DirectoryInfo(this.keyDestinationLocation);
			if (!directoryInfo.Exists)
			{
				directoryInfo.Create();
			}
			FileInfo fileInfo;
			// After the deletions no legacy private key remains, so the out value is the current
			// ba_id path; the return value is ignored because only the path is wanted.
			this.CheckForExistingPrivateKeyFile(out fileInfo);
			string arguments = StringHelper.FormatWith(ssSSHKeyGenCommandLine, fileInfo.FullName);
			Process process = new Process();
			process.StartInfo.FileName = this.rSyncPackage.SshKeygenPath;
			process.StartInfo.Arguments = arguments;
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.CreateNoWindow = true;
			process.Start();
			// The exit code is not read. Success means a public key file is found afterwards, and
			// the generator writes it as the private path plus .pub, which matches publicKeyName.
			process.WaitForExit();
			return this.CheckForExistingPublicKeyFile();
		}

		/// <summary>
		/// This may return the legacy public key when the current one is missing.
		/// </summary>
		public FileInfo GetPublicKeyFile()
		{
			FileInfo result;
			if (this.CheckForExistingPublicKeyFile(out result))
			{
				return result;
			}
			throw new NoKeyGeneratedException();
		}

		public FileInfo GetPrivateKeyFile()
		{
			FileInfo result;
			if (this.CheckForExistingPrivateKeyFile(out result))
			{
				return result;
			}
			throw new NoKeyGeneratedException();
		}

		/// <summary>
		/// This never throws: it returns the legacy file if only that exists, otherwise the
		/// current-name path, whether or not the file exists.
		/// </summary>
		public FileInfo GetPrivateKeyFilePath()
		{
			FileInfo result;
			this.CheckForExistingPrivateKeyFile(out result);
			return result;
		}

		public string GetKnownHostsFilePath()
		{
			return Path.Combine(this.keyDestinationLocation, this.knownHostsName);
		}

		/// <summary>
		/// Deletes at most one private and one public file. If both a current and a legacy file
		/// exist, only the current one is removed.
		/// </summary>
		private void DeleteExistingKeys()
		{
			FileInfo privateKeyFile;
			if (this.CheckForExistingPrivateKeyFile(out privateKeyFile))
			{
				privateKeyFile.Delete();
			}
			FileInfo publicKeyFile;
			if (this.CheckForExistingPublicKeyFile(out publicKeyFile))
			{
				publicKeyFile.Delete();
			}
		}

		private bool CheckForExistingPublicKeyFile()
		{
			FileInfo publicKeyFile;
			return this.CheckForExistingPublicKeyFile(out publicKeyFile);
		}

		private bool CheckForExistingPrivateKeyFile(out bool legacy)
		{
			FileInfo fileInfo;
			bool result = this.CheckForExistingPrivateKeyFile(out fileInfo);
			// True only when the lookup fell back to the legacy name, that is when ba_id is
			// missing and ba_id_dsa exists; when neither exists the name is the current one, so
			// this is false.
			legacy = (fileInfo.Name == this.legacyKeyGenerationName);
			return result;
		}

		private bool CheckForExistingPublicKeyFile(out FileInfo publicKeyFile)
		{
			publicKeyFile = new FileInfo(Path.Combine(this.keyDestinationLocation, this.publicKeyName));
			if (!publicKeyFile.Exists)
			{
				FileInfo fileInfo = new FileInfo(Path.Combine(this.keyDestinationLocation, this.legacyPublicKeyName));
				if (fileInfo.Exists)
				{
					publicKeyFile = fileInfo;
				}
			}
			return publicKeyFile.Exists;
		}

		private bool CheckForExistingPrivateKeyFile(out FileInfo privateKeyFile)
		{
			privateKeyFile = new FileInfo(Path.Combine(this.keyDestinationLocation, this.keyGenerationName));
			if (!privateKeyFile.Exists)
			{
				FileInfo fileInfo = new FileInfo(Path.Combine(this.keyDestinationLocation, this.legacyKeyGenerationName));
				if (fileInfo.Exists)
				{
					privateKeyFile = fileInfo;
				}
			}
			return privateKeyFile.Exists;
		}

		/// <summary>
		/// If the package cannot give an ssh path, it requests the default version once and checks
		/// again.
		/// </summary>
		private bool EnsureOKPackage()
		{
			if (!this.IsPackageOK())
			{
				this.rSyncPackage.RequestDefaultVersion();
			}
			return this.IsPackageOK();
		}

		/// <summary>
		/// The value read is not used; reading SshPath without an exception is what counts as a
		/// usable package.
		/// </summary>
		private bool IsPackageOK()
		{
			try
			{
				string sshPath = this.rSyncPackage.SshPath;
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
