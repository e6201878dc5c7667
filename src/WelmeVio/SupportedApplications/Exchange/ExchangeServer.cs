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
        /// A null is passed to the base constructor because this type adds no state of its own.
        /// </summary>
        public ExchangeServer()
            : base(null)
		{
		}
	}
}
