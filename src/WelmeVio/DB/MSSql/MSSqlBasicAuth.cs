using System;
using WelmeVio.Settings;

namespace WelmeVio.DB.MSSql
{
	/// <summary>
	/// Authenticates against MSSql using standard authentication.
	/// </summary>
	[Serializable]
	public class MSSqlBasicAuth : MSSqlAuth
	{
		/// <summary>
		/// Pooling is off, matching integrated auth; {3} is the timeout in seconds.
		/// </summary>
		[StaticSetting]
		protected static string StandardSecurityConnectionStringFormat = "Data Source={0};User ID={1};Password={2};Pooling=no;Connection Timeout={3};";
		
		private string userName;
		public string UserName {get{return this.userName;}}
		private string password;
		public string Password {get{return this.password;}}

		static MSSqlBasicAuth()
		{
			// set the static settings
			StaticSettings.Load(typeof(WelmeVio.DB.MSSql.MSSqlBasicAuth));
		}
		public MSSqlBasicAuth(string userName, string password)
		{
			this.userName = userName;
			this.password = password;
		}
		/// <summary>
		/// Provides a connection string appropriate for use with this authentication type.
		/// This function may need to be overridden for certain ISqlAuths.
		/// </summary>
		public override string GetConnectionString(string server, bool useMaster, int timeout)
		{
			string setInitialCatalog = useMaster ? MSSqlAuth.SetInitialCatalogConnectionStringPortion : "";
			// Values are inserted without escaping, so a ';' in the user name or password would
			// alter the connection string.
			return String.Format(MSSqlBasicAuth.StandardSecurityConnectionStringFormat, server, this.UserName, this.Password, timeout) + setInitialCatalog;
		}

	}
}
