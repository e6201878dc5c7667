/*
 * Unlocks or creates the encryption key kept in a cloud container and builds a backup manager
 * around it, passing the manager's three event streams on through this object's own subjects.
 * CreateBackupManager calls GetOrGenerateKey. If a key file exists, TryGetKey loads the encrypted
 * key info, may sync it after a lock check, and then decrypts it with the password. If no key file
 * exists and generation is allowed, a new key is encrypted, the lock check runs, and the key is
 * saved. TestPassword and ChangePassword reuse IsContainerInitialized and TryGetKey.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Async;
using WelmeVio.Chunking;
using WelmeVio.Cloud;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using WelmeVio.Logging;
using WelmeVio.BA.Core;
using System.Reactive.Subjects;
using WelmeVio.Globalization;

namespace WelmeVio.CloudDirectories
{
  #region Interface

  /// <summary>
  /// Aggregates all the configurations and instantiates the CloudBackupManager
  /// </summary>
  public class CloudBackupManagerFactory
  {
    #region Properties

    /// <summary>
    /// The subjects stay private, so callers can only observe messages and cannot push them.
    /// </summary>
    public IObservable<string> EventLog => eventLog.AsObservable();

    public IObservable<string> VerboseEventLog => verboseEventLog.AsObservable();

    public IObservable<string> VeryVerboseEventLog => veryVerboseEventLog.AsObservable();

    #endregion

    #region Methods

    /// <summary>
    /// A false result means no key object is present. Exceptions are logged, reported on EventLog
    /// and rethrown, wrapped under the localized message.
    /// </summary>
    public async Task<bool> IsContainerInitialized(CloudRootObjectArgs args)
    {
      try
      {
        return await CloudRootObject.IsInitialized(args);
      }
      catch (Exception ex)
      {
        LoggingHelper.LogError(ex);
        eventLog.OnNext($"Error occurred while checking whether container is initialized: {ex.Message}");

        throw new Exception(lsErrorLocatingKeyFileAtDestination, ex);
      }
    }

    /// <summary>
    /// Passes false for generation, so no lock check or sync happens here. Because TryGetKey turns
    /// decryption failures into Nothing, a false result covers both a missing key and a wrong
    /// password.
    /// </summary>
    public async Task<bool> TestPassword(CloudRootObjectArgs args, string password)
    {
      bool isInitialized = await IsContainerInitialized(args);
      if (!isInitialized)
        return false;

      try
      {
        return (await TryGetKey(args, password, false)).HasValue;
      }
      catch (Exception ex)
      {
        LoggingHelper.LogError(ex);
        eventLog.OnNext($"Error occurred while testing password: {ex.Message}");

        throw;
      }
    }

    public Task<Maybe<ICloudBackupManager>> CreateBackupManager(ICloudFileContainerAsync container, string password, ICloudDirectoriesOptions options, Func<Filter> fAlwaysCopyFilter, bool generateKeyIfNotThere, CancellationToken cancellationToken, ICanGetCloudThrottleSettings throttleSettings, ICanGetCloudImmutabilitySettings immutabilitySettings)
    {
      // The cancellation token and immutability settings travel inside CloudRootObjectArgs. The
      // key that comes back is mapped through Select into a manager whose FileStreamer is built
      // from that key.
      var backupManagerForContainer =
           GetOrGenerateKey(new CloudRootObjectArgs(container, cancellationToken, immutabilitySettings), password, generateKeyIfNotThere)
           .Select(k => CreateBackupManager(container, new FileStreamer(k), options, fAlwaysCopyFilter, throttleSettings, immutabilitySettings));

      return backupManagerForContainer;
    }

    public static Path BackupPath(BackupIdentifier id)
    {
      return CloudBackupManager.BackupPath(id);
    }

    public static Path CataloguePath(BackupIdentifier id)
    {
      return CloudBackupManager.CataloguePath(id);
    }

    #endregion

    #region Implementation

    private ICloudBackupManager CreateBackupManager(ICloudFileContainerAsync container, FileStreamer fileStreamer, ICloudDirectoriesOptions options, Func<Filter> fAlwaysCopyFilter, ICanGetCloudThrottleSettings throttleSettings, ICanGetCloudImmutabilitySettings immutabilitySettings)
    {
      // The subscriptions forward each manager message into the factory's matching subject, so one
      // subscriber to the factory sees every manager's output.
      var backupManager = new CloudBackupManager(container, fileStreamer, options, fAlwaysCopyFilter, throttleSettings, immutabilitySettings);
      backupManager.EventLog.Subscribe(eventLog.AsObserver());
      backupManager.VerboseEventLog.Subscribe(verboseEventLog.AsObserver());
      backupManager.VeryVerboseEventLog.Subscribe(veryVerboseEventLog.AsObserver());

      return backupManager;
    }

    private async Task<Maybe<Key>> TryGetKey(CloudRootObjectArgs args, string password, bool generateKeyIfNotThere)
    {
      eventLog.OnNext(string.Format(lsFound01, CloudRootObject.CryptObjectNameForLog));

      var eki = await CloudRootObject.LoadCryptObject(args);
      // A null result means the encrypted key info could not be loaded, so no decryption is tried.
      if (eki == null)
      {
        eventLog.OnNext("The key is invalid");
        return Maybe<Key>.Nothing;
      }

      // Only when generation is allowed is the lock checked and the key object synced. A failure
      // here, including an invalid lock status, returns Nothing instead of throwing.
      if (generateKeyIfNotThere)
      {
        try
        {
          await CheckObjectLockConfiguration(args);

          await CloudRootObject.SyncCryptObject(args, eki);
        }
        catch (Exception ex)
        {
          LoggingHelper.LogError(ex);
          eventLog.OnNext($"Error occurred while synchronizing key: {ex.Message}");

          return Maybe<Key>.Nothing;
        }        
      }

      try
      {
        // Decryption runs on the thread pool. A wrong password and a thrown error both end as
        // Nothing and differ only in the logged message.
        var maybe = await Task.Run(() => KeyManager.DecryptKey(password, eki));
        if (maybe.HasValue)        
          eventLog.OnNext(lsPasswordVerified);
        else        
          eventLog.OnNext(lsPasswordIncorrect);
        return maybe;
      }
      catch (Exception ex)
      {
        LoggingHelper.LogError(ex);
        eventLog.OnNext($"Error occurred while decrypting key: {ex.Message}");

        return Maybe<Key>.Nothing;
      }
    }

    /// <summary>
    /// Each step must succeed before the next: the key exists, then the old password decrypts it,
    /// then the lock check passes. Only after that is anything written.
    /// </summary>
    public async Task<bool> ChangePassword(CloudRootObjectArgs args, string oldPassword, string newPassword)
    {
      if (!await IsContainerInitialized(args))
      {
        eventLog.OnNext("No key found");
        return false;
      }

      var key = await TryGetKey(args, oldPassword, false);
      if (!key.HasValue)
      {
        eventLog.OnNext("Current password is incorrect");
        return false;
      }

      // Verify the ability to modify the key
      await CheckObjectLockConfiguration(args);

      // The old-password backup is written only when immutability is off. The key itself stays the
      // same; only the password that wraps it changes.
      if (!args.ImmutabilityEnabled)
      {
        eventLog.OnNext("The key is backed up");
        var ekiToSave = await Task.Run(() => KeyManager.EncryptKey(oldPassword, key.Single()));
        await CloudRootObject.SaveEncryptedKeyBackup(args, ekiToSave);
      }

      eventLog.OnNext("Encrypt key with a new password");
      EncryptedKeyInfo eki = await Task.Run(() => KeyManager.EncryptKey(newPassword, key.Single()));
      await CloudRootObject.SaveEncryptedKey(args, eki);

      return true;
    }

    private async Task<Maybe<Key>> GetOrGenerateKey(CloudRootObjectArgs args, string password, bool generateKeyIfNotThere)
    {
      // When generation is not allowed, a failed initialization check is swallowed and counts as
      // "no key file", which leads to Nothing.
      var keyFileExists = false;

      try
      {
        keyFileExists = await CloudRootObject.IsInitialized(args);
      }
      catch (Exception ex)
      {
        if (generateKeyIfNotThere)
          throw new KeyFileProtectionException(ex);
      }

      if (keyFileExists)
        return await TryGetKey(args, password, generateKeyIfNotThere);

      if (!generateKeyIfNotThere)
      {
        eventLog.OnNext("No key found and not required to generate one");
        return Maybe<Key>.Nothing;
      }

      eventLog.OnNext("No key found: generating new key");

      // The lock check comes after encryption but before the save. An invalid lock configuration
      // therefore throws before any key object is written.
      Key key = KeyManager.GenerateNewKey();

      var eki = await Task.Run(() =>
      {
        return KeyManager.EncryptKey(password, key);
      });

      // Verify the ability to save the key
      await CheckObjectLockConfiguration(args);

      await CloudRootObject.SaveEncryptedKey(args, eki);

      return key;
    }

    private async Task CheckObjectLockConfiguration(CloudRootObjectArgs args)
    {
      // Immutability: only the first time.
      if (args.Container.IsObjectLockChecked)
        return;

      // Immutability check
      var lockStatus = await args.Container.CheckObjectLockConfiguration(args.CancellationToken, args.ImmutabilitySettings?.ImmutabilityRetentionDays, true);
      // An invalid status is reported and then thrown as InvalidOperationException. A warning
      // status is only logged and the operation continues.
      if (lockStatus.IsNotValid(false))
      {
        var msg = $"Unsupported LockStatus: {lockStatus}";
        eventLog.OnNext(msg);
        throw new InvalidOperationException(msg);
      }
      else if (lockStatus.IsWarning())        
        eventLog.OnNext($"WARNING: {lockStatus}");
    }

    #endregion

    #region Implementation

    private readonly Subject<string> eventLog = new Subject<string>();
    private readonly Subject<string> verboseEventLog = new Subject<string>();
    private readonly Subject<string> veryVerboseEventLog = new Subject<string>();

    [LocalizedSetting]
    public static string lsErrorLocatingKeyFileAtDestination = "Unable to find key file at backup destination.";
    [LocalizedSetting, LocalizedSettingVerification(1)]
    private static string lsFound01 = "Found {0}";
    [LocalizedSetting]
    private static string lsPasswordVerified = "Password verified";
    [LocalizedSetting]
    private static string lsPasswordIncorrect = "Password incorrect";

    /// <summary>
    /// The static constructor runs before the type is first used, so the localized strings are
    /// loaded before any message reads them.
    /// </summary>
    static CloudBackupManagerFactory()
    {
      LocalizedSettings.Load(typeof(CloudBackupManagerFactory));
    }

    #endregion
  }

  #endregion
}
