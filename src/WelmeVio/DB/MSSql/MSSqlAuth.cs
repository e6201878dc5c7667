using System;
using WelmeVio.Settings;

namespace WelmeVio.DB.MSSql
{
	/// <summary>
	/// Base class for MSSql authentication types.
	/// </summary>
	[Serializable]
	public abstract class MSSqlAuth : ISqlAuth
	{
		/// <summary>
		/// Appended when useMaster is true so the connection opens in master.
		/// </summary>
		[StaticSetting]
		protected static string SetInitialCatalogConnectionStringPortion = "Initial Catalog=master;";

		static MSSqlAuth()
		{
			// set the static settings
			StaticSettings.Load(typeof(WelmeVio.DB.MSSql.MSSqlAuth));
		}
		public MSSqlAuth()
		{
		}
		/// <summary>
		/// Provides a connection string appropriate for use with this authentication type.
		/// </summary>
		public abstract string GetConnectionString(string server, bool useMaster, int timeout);
	}
}
