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
        /// A null is passed to the base constructor because this type adds no state of its own.
        /// </summary>
        public ExchangeStorageGroup()
            : base(null)
		{
		}
	}
}
