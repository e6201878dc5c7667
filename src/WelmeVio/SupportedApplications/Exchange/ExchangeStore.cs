using System;

namespace WelmeVio.SupportedApplications.Exchange
{
	/// <summary>
	/// Summary description for ExchangeStore.
	/// </summary>
	[Serializable]
	public class ExchangeStore: LDAPItem
	{
        /// <summary>
        /// Starts as an item without a value, as this type adds no state of its own.
        /// </summary>
        public ExchangeStore()
			:base()
		{
		}
	}
}
