using System;

namespace WelmeVio.SupportedApplications.Exchange
{
	/// <summary>
	/// Summary description for ExchangeStorageGroup.
	/// </summary>
	[Serializable]
	public class ExchangeStorageGroup: LDAPItem
	{
        /// <summary>
        /// Starts as an item without a value, as this type adds no state of its own.
        /// </summary>
        public ExchangeStorageGroup()
            : base()
		{
		}
	}
}
