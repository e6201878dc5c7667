using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace WelmeVio.Ralledex.Api
{
	/// <summary>
	/// Ralledex API statick command names.
	/// </summary>
	public static class RalledexCommandNames
	{
		/// <summary>
		/// Name of command to create a Ralledex data container.
		/// </summary>
		public const string Create = "--create";

		/// <summary>
		/// Name of command to attach a Ralledex data container.
		/// </summary>
		public const string Attach = "--attach";

		/// <summary>
		/// Name of command to detach a Ralledex data container.
		/// </summary>
		public const string Detach = "--detach";

		/// <summary>
		/// Name of command to mount a Ralledex data container.
		/// </summary>
		public const string Mount = "--mount";

		/// <summary>
		/// Name of command to unmount a Ralledex data container.
		/// </summary>
		public const string Unmount = "--unmount";

		/// <summary>
		/// Name of command to start a transfer cycle between a Ralledex Data Container and a Ralledex File Folder.
		/// </summary>
		public const string Sync = "--sync";

		/// <summary>
		/// Name of command to start synchronisation between a Ralledex Data Container on Amazon S3.
		/// </summary>
		public const string S3Sync = "--s3sync";

		/// <summary>
		/// Name of command to print a list of configured data containers.
		/// </summary>
		public const string List = "--list";

		/// <summary>
		/// Name of command to perform a consistency check on a Ralledex data container.
		/// </summary>
		public const string Check = "--check";

		/// <summary>
		/// Name of command to list the attributes of a Ralledex data container.
		/// </summary>
		public const string GetAttributes = "--get";

		/// <summary>
		/// Name of command to edit the configured attributes of a Ralledex data container.
		/// </summary>
		public const string SetAttributes = "--set";

		/// <summary>
		/// Name of command to delete a Ralledex data container.
		/// </summary>
		public const string Delete = "--delete";

		/// <summary>
		/// Name of command to delete a Ralledex data container on Amazon S3.
		/// </summary>
		public const string S3Delete = "--s3delete";

		/// <summary>
		/// Name of command to create a Ralledex checkpoint.
		/// </summary>
		public const string CreateCheckpoint = "--newcheckpoint";

		/// <summary>
		/// Name of command to delete the oldest Ralledex checkpoint.
		/// </summary>
		public const string DeleteOldestCheckpoint = "--deleteoldestcheckpoint";

		/// <summary>
		/// Name of command to create a virtual data container on Ralledex.
		/// </summary>
		public const string CreateVDImage = "--createvdimg";

		/// <summary>
		/// Name of command to delete a virtual data container on Ralledex.
		/// </summary>
		public const string DeleteVDImage = "--deletevdimg";

		/// <summary>
		/// Name of command to print a list of configured virtual data containers.
		/// </summary>
		public const string ListVDImages = "--listvdimg";

		/// <summary>
		/// Name of command to connect virtual data container to Windows.
		/// </summary>
		public const string ConnectVDImage = "--connectvdimg";

		/// <summary>
		/// Name of command to disconnect virtual data container from Windows.
		/// </summary>
		public const string DisconnectVDImage = "--disconnectvdimg";

		/// <summary>
		/// Name of command to update Ralledex configuration parameters.
		/// </summary>
		public const string UpdateRalledexConfigParameters = "--updatecfgparams";

		/// <summary>
		/// Name of command to list the license information.
		/// </summary>
		public const string GetLicenseInfo = "--license";

		/// <summary>
		/// Name of command to display the version of the remote server and the local client.
		/// </summary>
		public const string GetVersion = "--version";

		/// <summary>
		/// Name of command to stop Ralledex Service.
		/// </summary>
		public const string StopRalledexService = "--exit";
	}
}
