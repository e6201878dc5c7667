using System;

namespace WelmeVio.SupportedApplications.Exchange
{
    [Serializable]
    public class ExchangeOrganisation : LDAPItem
    {
        /// <summary>
        /// Passes null to LDAPItem; entries start without a value.
        /// </summary>
        public ExchangeOrganisation()
            : base(null)
        {
        }
    }
}
