using System;

namespace WelmeVio.SupportedApplications.Exchange
{
    [Serializable]
    public class ExchangeOrganisation : LDAPItem
    {
        /// <summary>
        /// Starts as an LDAPItem without a value.
        /// </summary>
        public ExchangeOrganisation()
            : base()
        {
        }
    }
}
