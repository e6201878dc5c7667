using System;

namespace WelmeVio.SupportedApplications.Exchange
{
    [Serializable]
    public class ExchangeAdminGroup : LDAPItem
	{
        /// <summary>
        /// Passes null to LDAPItem; entries start without a value.
        /// </summary>
        public ExchangeAdminGroup()
            : base(null)
        {
        }
    }
}
