/*
 * Checks files inside a mounted backup by test-restoring them through the shared LazarusHelper
 * instance. Initialize sets the helper's temp path and starts Lazarus logging tied to a
 * cancellation token. BeginVerification collects the mounted VHD paths, opens a test restore over
 * them and loads the map from mounted roots to original roots. VerifyFileIntegrity then runs per
 * file and records each failure under the file's original location. EndVerification calls Cleanup,
 * which clears the map, releases the helper and cancels logging before base cleanup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupEngines.BackupVerification;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Restore;
using Path = WelmeVio.Traverser.Path;
using LazarusWrapper = Lazarus.LazarusWrapper;
using LazarusReturnType = Lazarus.LazarusWrapper.LazarusReturnType;
using WelmeVio.BA.BackupEngines.Lazarus;

namespace WelmeVio.Lazarus.LazarusEngine.BackupVerification
{
    public class LazarusIntegrityVerifier : FileIntegrityVerifier
    {
        /// <summary>
        /// Maps each mounted VHD root to the original root it stands for. It is set in
        /// BeginVerification, read by GetOriginalPath and cleared in Cleanup.
        /// </summary>
        private IDictionary<Path, Path> _originalPaths;
        private CancellationTokenSource _lazarusLoggingCancellationTokenSource;

        /// <summary>
        /// Makes SetOneTimeFlagForReCreateIndexQuick run at most once per instance, however many
        /// files fail the hash check.
        /// </summary>
        private bool IsOneTimeFlagForReCreateIndexQuickInitialized;

        protected override void Cleanup()
        {
            // Failures here are only logged, and the finally block makes base cleanup run even
            // when the helper cleanup throws.
            try
            {
                _originalPaths = null;

                LazarusHelper.Instance.Cleanup();
                // The null-conditional call allows Cleanup to run before Initialize or a second
                // time after the source was cleared.
                _lazarusLoggingCancellationTokenSource?.Cancel();
                _lazarusLoggingCancellationTokenSource = null;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex);
            }
            finally
            {
                base.Cleanup();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            LazarusHelper.Instance.SetTempPath(WelmeVio.Preferences.BasicPreferences.GetInstance().TempPath);
            _lazarusLoggingCancellationTokenSource = new CancellationTokenSource();
            // The token lets Cleanup stop this logging by cancelling the source.
            LazarusEngineHelper.SetupLazarusLogging(_lazarusLoggingCancellationTokenSource.Token);
        }

        protected override void BeginVerification(AccessFileInBackup backupAccessor)
        {
            // The as-cast yields null when the backup cannot expose mountable VHDs, and
            // verification stops before anything is opened.
            var mountable = backupAccessor.MountableBackup as IHaveMountableVHDsEx ?? throw new ArgumentNullException("mountable");

            _storageFailureToken = mountable.GetStorageFailureCancellationToken();

            var vhdPaths = mountable.GetVHDPaths();
            if (vhdPaths == null || vhdPaths.Count == 0)
            {
                throw new InvalidOperationException(string.Format("{0} is empty", nameof(vhdPaths)));
            }

            // Each VHD entry is passed as a tuple of its key's and its value's full paths.
            var result = LazarusHelper.Instance.InitializeTestRestore(vhdPaths.Select(v => Tuple.Create(v.Key.FullPath, v.Value.FullPath)));
            if (result != LazarusReturnType.LBK_OK)
            {
                throw new InvalidOperationException(string.Format("InitializeTestRestore failed with error: {0}; ({1})", LocalizedEnums.ToString(result), result));
            }

            _originalPaths = mountable.GetOriginalPaths();
            // There must be one original path per VHD. For example, two VHDs with one original
            // path throws.
            if (_originalPaths == null || _originalPaths.Count != vhdPaths.Count)
            {
                throw new InvalidOperationException(string.Format("{0} is empty or doesn't match {1}", nameof(_originalPaths), nameof(vhdPaths)));
            }
        }

        protected override void EndVerification()
        {
            try
            {
                // The finally block ensures base.EndVerification still runs if Cleanup throws.
                Cleanup();
            }
            finally
            {
                base.EndVerification();
            }
        }

        protected override bool VerifyFileIntegrity(Path filePath, bool readMainDataStreamOnly, out ulong verifiedBytes)
        {
            // These defaults are what the caller gets when the helper call throws before setting
            // them.
            verifiedBytes = 0;
            bool isValid = false;
            // These paths are resolved before the try, so a null _originalPaths throws out of the
            // method instead of being recorded as a failed item.
            string originalParentPath = GetOriginalPath(filePath.Parent);
            string fileName = filePath.FileName.ToString();

            try
            {
                // A non-OK return code means the file could not be read, and it is thrown into the
                // catch below. A false isValid means the content did not match its hash.
                var result = LazarusHelper.Instance.VerifyTestRestoreFile(filePath.FullPath, readMainDataStreamOnly, out isValid, out verifiedBytes);
                if (result != LazarusReturnType.LBK_OK)
                {
                    throw new InvalidOperationException(string.Format("VerifyTestRestoreFile failed with error: {0}; ({1})", LocalizedEnums.ToString(result), result));
                }

                if (!isValid)
                {
                    _verificationResult.AddFailedItem(originalParentPath, fileName, BackupConditionEnum.BIV_FAILED_HASH_MISMATCH, true);

                    //Checks For ReCreate Index Quick
                    if (!string.IsNullOrEmpty(_jobKey) && !IsOneTimeFlagForReCreateIndexQuickInitialized)
                    {
                        LazarusEngine.SetOneTimeFlagForReCreateIndexQuick(_jobKey);
                        IsOneTimeFlagForReCreateIndexQuickInitialized = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including a non-OK return code, marks the file as unreadable
                // and makes the method return false.
                isValid = false;

                _verificationResult.AddFailedItem(originalParentPath, fileName, BackupConditionEnum.BIV_FAILED_TO_READ_BACKUP, true);
                LoggingHelper.LogError(ex, $"Error verifying integrity of '{filePath.NormalPath}' ({GetOriginalPath(filePath)}).");
            }

            return isValid;
        }

        /// <summary>
        /// Returns the original location for a mounted path by finding the first map key whose
        /// NormalPath is a case-insensitive prefix and reparenting onto its value. For example, a
        /// mounted path under key root K becomes the same relative path under K's original root.
        /// When no key matches, the result is an empty string.
        /// </summary>
        private string GetOriginalPath(Path mountedPath)
        {
            if (_originalPaths == null)
            {
                throw new ArgumentNullException(nameof(_originalPaths));
            }

            foreach (var key in _originalPaths.Keys)
            {
                if (mountedPath.NormalPath.StartsWith(key.NormalPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    return mountedPath.Reparent(key, _originalPaths[key]).NormalPath;
                }
            }

            return String.Empty;
        }
    }
}
