using System;
using WelmeVio.Settings;

namespace WelmeVio.DB.MSSql
{
	/// <summary>
	/// Authenticates against MSSql using SSPI.
	/// </summary>
	[Serializable]
	public class MSSqlIntegratedAuth : MSSqlAuth
	{
		/// <summary>
		/// Pooling is off, so each connection really opens and closes, and connection tests reflect
		/// the server's current state.
		/// </summary>
		[StaticSetting]
		protected static string IntegratedSecurityConnectionStringFormat = "Data Source={0};Integrated Security=SSPI;Pooling=no;Connection Timeout={1};";

		static MSSqlIntegratedAuth()
		{
			// set the static settings
			StaticSettings.Load(typeof(WelmeVio.DB.MSSql.MSSqlIntegratedAuth));
		}
		public MSSqlIntegratedAuth()
		{
		}
		/// <summary>
		/// Provides a connection string appropriate for use with this authentication type.
		/// This function may need to be overridden for certain ISqlAuths.
		/// </summary>
		public override string GetConnectionString(string server, bool useMaster, int timeout)
		{
			// The catalog portion is appended after the formatted string, so the format has to end
			// in a semicolon.
			string setInitialCatalog = useMaster ? MSSqlAuth.SetInitialCatalogConnectionStringPortion : "";
			return String.Format(MSSqlIntegratedAuth.IntegratedSecurityConnectionStringFormat, server, timeout) + setInitialCatalog;
		}

	}
}
