using System;

namespace WelmeVio.SupportedApplications.Exchange
{
	/// <summary>
	/// Summary description for ExchangeServer.
	/// </summary>
	[Serializable]
	public class ExchangeServer: LDAPItem
	{
        /// <summary>
        /// Starts as an item without a value, as this type adds no state of its own.
        /// </summary>
        public ExchangeServer()
            : base()
		{
		}
	}
}
