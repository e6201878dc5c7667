using System.Collections.Generic;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.CryptoSafeGuard
{
    /// <summary>
    /// What went wrong while granting access to a protected destination, as report conditions;
    /// empty when access was granted and the shield is in the state the licence and settings ask.
    /// </summary>
    public class ProtectedDestinationAccessorResult
    {
        private readonly List<BackupConditionEnum> conditions = new List<BackupConditionEnum>();

        public List<BackupConditionEnum> Conditions
        {
            get { return conditions; }
        }
    }
}
