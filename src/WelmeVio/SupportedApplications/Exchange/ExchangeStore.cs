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
        /// A null is passed to the base constructor because this type adds no state of its own.
        /// </summary>
        public ExchangeStore()
			:base(null)
		{
		}
	}
}
