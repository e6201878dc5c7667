using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WelmeVio.BA.Exmerge;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	/// <summary>
	/// Settings for the Exmerge backup engine.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Product)]
	internal class ExmergeEngineSettings : SettingsBase
	{
		#region Default constructor
		/// <summary>
		/// Default constructor.
		/// </summary>
		private ExmergeEngineSettings ()
		{	
			this.serverInformation = new ServerSettings[0];

			base.LoadSettings ();
		}

		public ExmergeEngineSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		
		}
		#endregion

		#region Setting Fields
		/// <summary>
		/// Abridged information about the Exchange Servers.
		/// </summary>
		[Setting] private ServerSettings[] serverInformation ;
		#endregion

		/// <summary>
		/// Determines if we have known specific settings for the provided Exchange Server name.
		/// </summary>
		/// <param name="serverName">Name of the Exchange Server.</param>
		/// <returns></returns>
		public bool HasServerSettings (string serverName)
		{
			for (int i = 0; i < this.serverInformation.Length; i ++)
			{
				// Server names match without regard to case; a null name on either side throws.
				if (this.serverInformation[i].ServerName.ToLower () == serverName.ToLower ())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Gets the <see cref="ServerSettings"/> information for the named Exchange Server.
		/// Returns null if no specific settings are known.
		/// </summary>
		/// <param name="serverName">Name of the Exchange Server.</param>
		/// <returns></returns>
		public ServerSettings GetServerSettings (string serverName)
		{
			for (int i = 0; i < this.serverInformation.Length; i ++)
			{
				if (this.serverInformation[i].ServerName.ToLower () == serverName.ToLower ())
				{
					return this.serverInformation[i];
				}
			}

			// A null return means no stored settings; HasServerSettings lets callers check first.
			return null;
		}

		/// <summary>
		/// Sets the provided <see cref="ServerSettings"/> specifically for an Exchange server.
		/// </summary>
		/// <param name="settings">The available settings.</param>
		public void SetServerSettings (ServerSettings settings)
		{
			bool found = false;
			for (int i = 0; i < this.serverInformation.Length; i ++)
			{
				// Every case-insensitive match is replaced, so duplicate entries are all
				// overwritten.
				if (this.serverInformation[i].ServerName.ToLower () == settings.ServerName.ToLower ())
				{
					this.serverInformation[i] = settings;
					found = true;
				}
			}

			if (!found)
			{
				// Arrays cannot grow, so the entry is appended through an ArrayList and copied
				// back to a typed array.
				ArrayList listContainer = new ArrayList (this.serverInformation);
				listContainer.Add (settings);
				this.serverInformation = (ServerSettings[])listContainer.ToArray (typeof (ServerSettings));
			}

			// Each change is saved at once, so there is no separate save step.
			this.SaveSettings ();
		}

		[NonSetting]
		private static ExmergeEngineSettings instance;
		
		/// <summary>
		/// Lazily created on first call and shared afterwards; creation has no locking.
		/// </summary>
		public static ExmergeEngineSettings GetInstance ()
		{
			if (ExmergeEngineSettings.instance == null)
			{
				ExmergeEngineSettings.instance = new ExmergeEngineSettings ();
			}

			return ExmergeEngineSettings.instance;
		}
	}
}
