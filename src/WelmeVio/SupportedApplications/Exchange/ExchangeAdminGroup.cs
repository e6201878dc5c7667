using System;

namespace WelmeVio.SupportedApplications.Exchange
{
    [Serializable]
    public class ExchangeAdminGroup : LDAPItem
	{
        /// <summary>
        /// Starts as an LDAPItem without a value.
        /// </summary>
        public ExchangeAdminGroup()
            : base()
        {
        }
    }
}
