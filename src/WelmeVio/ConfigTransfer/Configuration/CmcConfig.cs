/*
 * Carries central-monitoring subscription settings in a transfer template. Import writes them onto
 * the shared CMServices instance and then persists them with SaveMe.
 */
using System;
using WelmeVio.BA.SupportedApplications.CentralMonitoring;

namespace WelmeVio.ConfigTransfer.Configuration
{
    [Serializable]
    public class CmcConfig : IImportableConfig
    {
        public bool IsActive { get; set; }

        public bool IsAllSelected { get; set; }

        public string AccountId { get; set; } = string.Empty;

        public string AuthorizationKey { get; set; } = string.Empty;

        public string OrganizationName { get; set; } = string.Empty;

        public void Import()
        {
            var serviceSubscription = CMServices.Instance;
            serviceSubscription.IsActive = IsActive;
            // The registered flag follows IsActive, so an active import is also marked registered
            // and an inactive one is marked unregistered.
            serviceSubscription.IsRegistered = IsActive;
            serviceSubscription.AccountID = AccountId;
            serviceSubscription.AuthorizationKey = AuthorizationKey;
            serviceSubscription.OrganizationName = OrganizationName;
            serviceSubscription.IsAllSelected = IsAllSelected;
            serviceSubscription.SaveMe();
        }
    }
}
