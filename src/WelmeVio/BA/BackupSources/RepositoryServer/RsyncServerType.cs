using System;
using WelmeVio.Settings;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.Help;
using HelpKeys = WelmeVio.BA.Help.Keys;
using WelmeVio.Help;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupSources.RepositoryServer;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSources.RepositoryServer
{
	/// <summary>
	/// The type of the Rsync servers.
	/// </summary>
	[Serializable]
	public class RsyncServerType
	{
		/// <summary>
		/// The type of the Rsync Server.
		/// </summary>
		private RsyncServerTypeEnum serverType;

		/// <summary>
		/// Constructor to create the server type class.
		/// </summary>
		/// <param name="type"></param>
		public RsyncServerType(RsyncServerTypeEnum type)
		{
			this.serverType = type;
		}

		/// <summary>
		/// The type of the Rsync Server.
		/// </summary>
		public RsyncServerTypeEnum ServerType
		{
			get { return this.serverType; }
		}

		/// <summary>
		/// Description object.
		/// </summary>
		public string Description
		{
            get { return LocalizedEnums.ToString(serverType); }
		}

		/// <summary>
		/// Default port.
		/// </summary>
		public uint DefaultPort
		{
			get
			{
				switch (serverType)
				{
					case RsyncServerTypeEnum.ssh:
						return 22;

					case RsyncServerTypeEnum.daemon:
                    case RsyncServerTypeEnum.daemonTunnel:
						return 873;

					default:
						return 22;
				}
			}
		}
	}
}
