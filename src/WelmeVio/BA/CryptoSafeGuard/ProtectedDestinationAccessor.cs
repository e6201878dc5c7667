/*
 * Temporarily widens the allow lists of the protector filters on backup destinations for the
 * length of an operation, then narrows them again on disposal. GrantAccess adds or updates a
 * filter for each destination with the perpetual apps plus the extra apps, keeps the result that
 * splits those filters into new and already existing ones, and then starts or stops the protector
 * as licence and preference require. Dispose reads that kept result, so GrantAccess must run first
 * for anything to be reverted.
 */
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Licensing;
using WelmeVio.Preferences;
using WelmeVio.Logging;
using ProtectorWrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelmeVio.BA.CryptoSafeGuard
{
    public class ProtectedDestinationAccessor : IDisposable
    {
        private readonly List<string> protectedPaths;
        private readonly List<string> whitelistedApps;
        private readonly ProtectorFilterHandlingPolicy policy;

        /// <summary>
        /// Holds the result of the last GrantAccess for Dispose; if GrantAccess throws before
        /// assigning it, this initial instance stays in place.
        /// </summary>
        private ProtectPathResult protectPathsResult = new ProtectPathResult();

        public ProtectedDestinationAccessor(IEnumerable<string> protectedPaths, IEnumerable<string> whitelistedApps, ProtectorFilterHandlingPolicy policy)
        {
            // Each destination becomes a wildcard for its contents, e.g. D:\Backup becomes
            // D:\Backup\*; the folder entry itself gets no filter here.
            this.protectedPaths = protectedPaths.Select(p => Path.Combine(p, "*")).ToList();
            this.whitelistedApps = whitelistedApps.ToList();
            this.policy = policy;
        }

        public ProtectedDestinationAccessorResult GrantAccess()
        {
            var result = new ProtectedDestinationAccessorResult();

            try
            {
                // Perpetual entries come first; Concat keeps any name that appears in both lists
                // twice.
                var allowedApps = ProtectorAllowedApps.Perpetual.Concat(whitelistedApps).ToList();
                protectPathsResult = AddOrUpdateProtectorFilterEntries(protectedPaths, allowedApps);
            }
            catch (Exception e)
            {
                result.Conditions.Add(BackupConditionEnum.RANSOMWARE_PROTECTION_UNEXPECTED_ERROR);
                EventLog.LogError(ErrorLevel.Error, "ProtectedDestinationAccessor", String.Empty, $"Error granting access to backup destination for the following apps: {String.Join(",", whitelistedApps)}", e);
            }

            // Runs even when the filter step failed, so each failure adds its own condition
            // instead of ending the method.
            try
            {
                // False means protection is wanted but the protector did not start; stopping an
                // unneeded protector counts as success.
                if (!StartBackupProtectorIfRequired())
                {
                    result.Conditions.Add(BackupConditionEnum.RANSOMWARE_PROTECTION_UNABLE_TO_START_SHIELD);
                }
            }
            catch (Exception e)
            {
                result.Conditions.Add(BackupConditionEnum.RANSOMWARE_PROTECTION_UNEXPECTED_ERROR);
                EventLog.LogError(ErrorLevel.Error, "ProtectedDestinationAccessor", String.Empty, "Error starting backup protector", e);
            }

            return result;
        }


        public void Dispose()
        {
            // no-op if no changes
            if (!protectPathsResult.FiltersChanged)
            { 
                return;
            }

            try
            {
                //  will pick up all the whitelistedApps by filter path
                List<string> protectedPaths = protectPathsResult.UpdatedFilters.Select(f => f.Path).ToList();
                List<ProtectorFilter> addedFilters = protectPathsResult.AddedFilters;

                // handled added filters
                if (policy == ProtectorFilterHandlingPolicy.DeleteNew)
                {
                    // remove filters completely
                    ProtectorHelper.DeleteFilters(addedFilters);
                }
                else
                {
                    // add the protected paths of the added filters to the updated ones
                    protectedPaths.AddRange(addedFilters.Select(f => f.Path));
                }

                // Rewrites the remaining filters with only the perpetual apps, which removes the
                // apps GrantAccess added; under DeleteNew this list holds only the filters that
                // existed before GrantAccess.
                AddOrUpdateProtectorFilterEntries(protectedPaths, ProtectorAllowedApps.Perpetual);
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Error, "ProtectedDestinationAccessor", String.Empty, $"Error denying access to backup destination for the following apps: {String.Join(",", whitelistedApps)}", e);
            }
        }

        private ProtectPathResult AddOrUpdateProtectorFilterEntries(IEnumerable<string> paths, List<string> whitelistApps)
        {
            return ProtectorHelper.ProtectPaths(paths, whitelistApps);
        }

        /// <summary>
        /// first start the Protector if all the criteria are fulfilled
        /// </summary>
        /// <returns><c>true</c>, if backup protector was started, <c>false</c> otherwise.</returns>
        private bool StartBackupProtectorIfRequired()
        {
            var hasBackupCareTrialOrBetaOrSubscription = BAProductManager.GetInstance().HasBackupCareTrialOrBetaOrSubscription();
            var preferences = BasicPreferences.GetInstance();
            var isCryptoSafeGuardShieldEnabled = preferences.IsCryptoSafeGuardShieldEnabled;
            var shouldProtect = hasBackupCareTrialOrBetaOrSubscription && isCryptoSafeGuardShieldEnabled;
            var alreadyProtecting = ProtectorHelper.Started;
            
            // Protection is unwanted when either the licence check or the preference fails; a
            // running protector is then stopped, its stop result is ignored and true is returned.
            if (!shouldProtect)
            {
                if (alreadyProtecting)
                {
                    ProtectorHelper.StopBackupProtector();
                }

                return true;
            }

            if (alreadyProtecting)
            {
                return true;
            }

            return ProtectorHelper.StartBackupProtector();
        }
    }
}
