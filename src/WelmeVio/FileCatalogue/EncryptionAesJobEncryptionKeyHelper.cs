using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.CryptoService;
using WelmeVio.DependencyInjection;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.Win32;
using Ninject;
using System;
using System.IO;
using System.Runtime.InteropServices;

using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.FileCatalogue
{
  public static class EncryptionAesJobEncryptionKeyHelper
  {
    #region Localized strings
    [LocalizedSetting, LocalizedSettingVerification(2, new string[] { })]
    private static readonly string lsCantCopyFromAtoB;
    [LocalizedSetting, LocalizedSettingVerification(1, new string[] { })]
    private static readonly string lsCantCreateKeyFolder1;
    #endregion Localized strings

    /// <summary>
    /// Name of the folder created under a backup root or the local data path to hold one key file
    /// per job.
    /// </summary>
    const string JobEncryptionKeysDirectory = @".keys";

    static EncryptionAesJobEncryptionKeyHelper()
    {
      lsCantCopyFromAtoB = "Unable to copy {0} to {1}";
      lsCantCreateKeyFolder1 = "Unable to create destination folder {0}";
      LocalizedSettings.Load(typeof(EncryptionAesJobEncryptionKeyHelper));
    }

    /// <summary>
    /// Gets the path for the job encryption keys directory.
    /// </summary>
    /// <param name="parentForJobEncryptionKeysDirectory">The path to the folder in which to create a job encryption keys directory.</param>
    /// <returns>Path to the job encryption keys directory.</returns>
    public static Path MakePathForJobEncryptionKeysDirectory(Path parentForJobEncryptionKeysDirectory)
    {
      return parentForJobEncryptionKeysDirectory.Construct(new Path.Component(JobEncryptionKeysDirectory));
    }

    /// <summary>
    /// Gets the path to the local key directory.
    /// </summary>
    /// <returns>Path to the local key directory.</returns>
    public static Path GetLocalKeysDirectory()
    {
      return GetKeysDirectoryAtBackupLocation(BasicPreferences.GetInstance().DataPath);
    }

    /// <summary>
    /// Gets the path to the key directory at the specified backup location.
    /// </summary>
    /// <param name="backupRootDir">Path of the backup.</param>
    /// <returns>Path to the key directory.</returns>
    public static Path GetKeysDirectoryAtBackupLocation(string backupRootDir)
    {
      return MakePathForJobEncryptionKeysDirectory(Path.FromString(backupRootDir));
    }

    /// <summary>
    /// Gets the path to the local key file.
    /// </summary>
    /// <param name="jobId">JobId for the job.</param>
    /// <returns>Path to the local key file.</returns>
    public static Path GetLocalKeyFile(string jobId)
    {
      // The key file name is the job id plus the key file extension, so two jobs with the same id
      // share one file.
      return Path.FromString(System.IO.Path.Combine(GetLocalKeysDirectory().LogicalPath, jobId +
        EncryptionAesJobEncryptionKeySettings.JobEncryptionKeyFileExtension));
    }

    /// <summary>
    /// Gets the path to the key file at the specified backup location. 
    /// </summary>
    /// <param name="jobId">The actual JobId, not the name of the .key file</param>
    /// <param name="backupRootDir">Path of the backup.</param>
    /// <returns>Path to the key file.</returns>
    public static Path GetKeyFileAtBackupLocation(string jobId, string backupRootDir)
    {
      return Path.FromString(System.IO.Path.Combine(GetKeysDirectoryAtBackupLocation(backupRootDir).LogicalPath, jobId +
        EncryptionAesJobEncryptionKeySettings.JobEncryptionKeyFileExtension));
    }

    /// <summary>
    /// Creates the password intended to be used to encrypt the catalogue using the local key file.
    /// If the local key file 
    /// 1. does not exist, the method creates a valid 256-bit password and encrypts and stores the
    ///    in the local key file if the local key file does not exist.
    /// 2. exists, the method checks if the input parameter 'encryptionPassword' is the valid password
    ///    to decrypt the local key file. If the password is not valid,
    ///    <see cref="WelmeVio.BackupEncryption.ErrorHandling.EncryptionAesInvalidPasswordException"/> will be thrown. If the password is valid then the local key file will be
    ///    decrypted using that password and deserialized into the <see cref="WelmeVio.BackupEncryption.CryptoService.EncryptionAesJobEncryptionKey"/> object.
    /// The bytes of the job encryption key are returned as a hexadecimal string.
    /// </summary>
    /// <param name="jobId">The numeric part of the local key file name.</param>
    /// <param name="encryptionPassword">
    /// The password to be used to protect the 'jobId' key file. This is usually the AES encryption
    /// password chosen by the user while setting up the encryption for the job but may also be an empty
    /// string to represent a password for no-AES-encryption situations.
    /// </param>
    /// <returns>
    /// The valid password which is created for the specified jobId and is valid for encrypting the catalogue.
    /// </returns>
    /// <exception cref="WelmeVio.BackupEncryption.ErrorHandling.EncryptionAesInvalidPasswordException">If the local key file exists and the input 'encryptionPassword' is incorrect for decrypting local key file.</exception>
    public static string CreateOrReusePasswordToEncryptCatalogueUsingLocalKeyFile(string jobId, string encryptionPassword)
    {
      // The key directory is the local data path, not a backup location; the manager creates or
      // reuses the key file there.
      EncryptionAesJobEncryptionKeySettings settings = new EncryptionAesJobEncryptionKeySettings(encryptionPassword, jobId, GetLocalKeysDirectory().LogicalPath);

      var jobEncryptionKeyManager = NinjectKernel.Instance.Get<IEncryptionAesJobEncryptionKeyManager>();
      var key = jobEncryptionKeyManager.GetJobEncryptionKeyToEncryptWith(settings);

      // BitConverter.ToString gives uppercase hex pairs joined by dashes, e.g. bytes 0x1A, 0x2B
      // become "1A-2B", so the returned password is this text, not the raw bytes.
      return BitConverter.ToString(key.Bytes);
    }


    /// <summary>
    /// Gets the password to decrypt the catalogue using the local key file, given the jobId and the encryption password.
    /// </summary>
    /// <param name="jobId">Job ID.</param>
    /// <param name="encryptionPassword">Encryption password.</param>
    /// <returns>If decryption is done correctly, the bytes of the job encryption key as a hexadecimal string, otherwise an exception is thrown.</returns>
    /// <exception cref="WelmeVio.BackupEncryption.ErrorHandling.EncryptionAesInvalidPasswordException">If the local key file exists and the input 'encryptionPassword' is incorrect for decrypting local key file.</exception>
    public static string GetPasswordToDecryptCatalogueUsingLocalKeyFile(string jobId, string encryptionPassword)
    {
      var settings = new EncryptionAesJobEncryptionKeySettings(encryptionPassword, jobId, GetLocalKeysDirectory().LogicalPath);
      return GetPasswordToDecryptCatalogueWith(settings);
    }


    /// <summary>
    /// Is used to get the password needed to decrypt the catalogue using a given key file (jobEncryptionKeysDirectory+jobId.key) at the specifed backup location
    /// </summary>
    /// <param name="backupRootDir">Path of the backup.</param>
    /// <param name="jobId">Job ID.</param>
    /// <param name="encryptionPassword">The existing encryption password.</param>
    /// <returns>If decryption is done correctly, the bytes of the job encryption key as a hexadecimal string, otherwise an exception is thrown</returns>
    public static string GetPasswordToDecryptCatalogueUsingKeyFileAtBackupLocation(string backupRootDir, string jobId, string encryptionPassword)
    {
      var settings = new EncryptionAesJobEncryptionKeySettings(encryptionPassword, jobId, GetKeysDirectoryAtBackupLocation(backupRootDir).LogicalPath);
      return GetPasswordToDecryptCatalogueWith(settings);
    }


    /// <summary>
    /// Copies the local key file to the specified backup location.
    /// If the key file already exist there, it is overwritten.
    /// </summary>
    /// <param name="jobId">Job ID.</param>
    /// <param name="backupRootDir">Path of backup.</param>
    /// <exception cref="System.ArgumentNullException">If jobId is null,empty or consists only of blanks or if backupRootDir is null, empty or consists only of blanks</exception>
    public static void CopyLocalKeyFileToBackup(string jobId, string backupRootDir)
    {
      // Checked here as well as in CopyKeyFileBetweenBackups because the local key path is built
      // from jobId before that call.
      if (StringHelper.IsNullOrWhiteSpace(jobId))
      {
        throw new ArgumentNullException("jobId");
      }

      if (StringHelper.IsNullOrWhiteSpace(backupRootDir))
      {
        throw new ArgumentNullException("backupRootDir");
      }

      string keyFileSourcePath = GetLocalKeyFile(jobId).LogicalPath;

      CopyKeyFileBetweenBackups(jobId, keyFileSourcePath, backupRootDir);
    }

    /// <summary>
    /// Copies the key file that is present at the location specified in keyFileSourcePath to the specified destination backup location.
    /// If the key file already exist there, it is overwritten.
    /// </summary>
    /// <param name="jobId">Job ID.</param>
    /// <param name="keyFileSourcePath">Path of the key file to be copied to the destination</param>
    /// <param name="destinationBackupRootDir">Path of the backup to whom the key file must be copied.</param>
    /// <exception cref="System.ArgumentNullException">
    /// If either of jobId or keyFileSourcePath or destinationBackupRootDir is 
    /// null, empty or consists only of blanks.
    /// </exception>
    /// <exception cref="WelmeVio.Win32.Win32ExceptionEx">
    /// If copy of the file is unsuccessful.
    /// </exception>
    public static void CopyKeyFileBetweenBackups(string jobId, string keyFileSourcePath, string destinationBackupRootDir)
    {
      if (StringHelper.IsNullOrWhiteSpace(jobId))
      {
        throw new ArgumentNullException("jobId");
      }

      if (StringHelper.IsNullOrWhiteSpace(keyFileSourcePath))
      {
        throw new ArgumentNullException("keyFileSourcePath");
      }

      if (StringHelper.IsNullOrWhiteSpace(destinationBackupRootDir))
      {
        throw new ArgumentNullException("destinationBackupRootDir");
      }

      // The key folder must exist before the copy, or the copy fails for a missing destination
      // directory.
      CreateKeyDirIfNeeded(destinationBackupRootDir);

      string keyFileDestinationPath = GetKeyFileAtBackupLocation(jobId, destinationBackupRootDir).LogicalPath;
      // overwrite the destination file if it already exists
      if (!Kernel32API.CopyFileImpl(keyFileSourcePath, keyFileDestinationPath, false))
      {
        // Read the error straight after the failed call, before logging can overwrite the thread's
        // last error.
        int DOSErrorNumber = Marshal.GetLastWin32Error();
        string message = lsCantCopyFromAtoB.FormatWith(keyFileSourcePath, keyFileDestinationPath);

        EventLog.LogError(ErrorLevel.High, "CopyKeyFileBetweenBackups", string.Format("{0}", DOSErrorNumber), message);
        throw new Win32ExceptionEx(DOSErrorNumber, message);
      }
    }


    /// <summary>
    /// Re-encrypt local key file with new password
    /// </summary>
    /// <param name="jobId">jobId</param>
    /// <param name="oldPassword">oldPassword</param>
    /// <param name="newPassword">newPassword</param>
    public static void ReEncryptLocalKeyFileWithNewPassword(string jobId, string oldPassword, string newPassword)
    {
      try
      {
        // The settings carry the old password so the existing key file can be opened before it is
        // saved under the new one.
        var settings = new EncryptionAesJobEncryptionKeySettings(oldPassword, jobId, GetLocalKeysDirectory().LogicalPath);

        var jobEncryptionKeyManager = NinjectKernel.Instance.Get<IEncryptionAesJobEncryptionKeyManager>();
        jobEncryptionKeyManager.ChangePasswordAndSave(settings, newPassword);

        EventLog.AlternateLog(
          "ReEncryptLocalKeyFileWithNewPassword",
          string.Format("The Key file for the job {0} is re-encrypted.", jobId));
      }
      catch (Exception exception)
      {
        EventLog.LogError(
          ErrorLevel.High,
          "ReEncryptLocalKeyFileWithNewPassword",
          string.Empty,
          string.Format("Failed to re-encrypt the key file for the job {0}", jobId),
          exception);
        // Rethrow after logging so callers still see the original failure and stack trace.
        throw;
      }
    }

    /// <summary>
    /// Tests if the password given is valid to decrypt the key file present at the given location backupRootDir
    /// for the corresponding job.
    /// <returns>
    /// true if the key file is present at the backupRootDir for the corresponding job and the password is 
    /// valid to decrypt the key file, false otherwise.
    /// </returns>
    /// </summary>
    /// <exception cref="System.IO.DirectoryNotFoundException">
    /// Thrown if backupRootDir does not exist.
    /// </exception>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if machineNameJobKey is null.
    /// </exception>
    /// <exception cref="System.IO.FileNotFoundException">
    /// Thrown if the key file does not exist at backupRootDir.
    /// </exception>
    public static bool TestPasswordAtBackupLocation(string backupRootDir, IMachineNameJobKey machineNameJobKey, string passwordToTest)
    {
      // Each missing precondition throws instead of returning false, so false only ever means a
      // wrong or empty password.
      if (!Directory.Exists(backupRootDir))
      {
        throw new DirectoryNotFoundException(backupRootDir);
      }

      if (machineNameJobKey == null)
      {
        throw new ArgumentNullException("machineNameJobKey");
      }

      // The key file is looked up by the job key of machineNameJobKey, not by a machine name.
      Path keyFile = GetKeyFileAtBackupLocation(machineNameJobKey.JobKey, backupRootDir);

      if (!FileRoutines.Exists(keyFile.LogicalPath))
      {
        throw new FileNotFoundException(keyFile.LogicalPath);
      }

      try
      {
        // Inside the try only so the early return shares the single exit path; an empty password
        // never reaches decryption.
        if (StringHelper.IsNullOrEmpty(passwordToTest))
        {
          // Validation logic below sees no password (null or empty) as a valid password, but
          // this method must recognize passwordToTest as null or empty string as an invalid password.
          // Therefore, defining here that nothing is a valid password makes this method consistent.
          return false;
        }

        // The returned key is discarded; the call only tests whether decryption succeeds.
        GetPasswordToDecryptCatalogueUsingKeyFileAtBackupLocation(
          backupRootDir, machineNameJobKey.JobKey, passwordToTest);
      }
      catch (BackupEncryption.ErrorHandling.EncryptionAesInvalidPasswordException)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Decrypts and returns the password stored in the key file for a given settings
    /// </summary>
    /// <param name="settings">Settings</param>
    static string GetPasswordToDecryptCatalogueWith(EncryptionAesJobEncryptionKeySettings settings)
    {
      var jobEncryptionKeyManager = NinjectKernel.Instance.Get<IEncryptionAesJobEncryptionKeyManager>();
      var key = jobEncryptionKeyManager.GetJobEncryptionKeyToDecryptWith(settings);
      // Same hex format as the encrypt path, so a catalogue encrypted with one can be decrypted
      // with the other.
      return BitConverter.ToString(key.Bytes);
    }

    /// <summary>
    /// Creates and configures a new folder for the job key at the specified backup location if needed.
    /// </summary>
    /// <param name="backupRootDir">The path of the folder that would contain the key folder at the end of this method.</param>
    /// <exception cref="WelmeVio.Win32.Win32ExceptionEx">
    /// Thrown of the key directory needs to be created at backupRootDir and its creation fails.
    /// </exception>
    static void CreateKeyDirIfNeeded(string backupRootDir)
    {
      // Path is built the same way as in GetKeyFileAtBackupLocation so the folder created here is
      // the one the copy targets.
      string jobEncryptionKeysDirectory = GetKeysDirectoryAtBackupLocation(backupRootDir).LogicalPath;
      if (!DirectoryEx.CreateDirectoryWithRetryNoException(jobEncryptionKeysDirectory))
      {
        // The error code is taken right after the failed create so it still belongs to that call.
        int DOSErrorNumber = Marshal.GetLastWin32Error();
        string message = lsCantCreateKeyFolder1.FormatWith(jobEncryptionKeysDirectory);

        EventLog.LogError(ErrorLevel.High, "CreateKeyDirIfNeeded", string.Format("{0}", DOSErrorNumber), message);
        throw new Win32ExceptionEx(DOSErrorNumber, message);
      }
    }
  }
}
