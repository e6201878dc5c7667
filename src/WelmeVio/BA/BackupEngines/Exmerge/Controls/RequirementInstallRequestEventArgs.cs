/*
 * Event data for InstallButtonClicked, carrying the requirement whose install or upgrade was
 * requested; it is fixed at construction and read-only afterwards.
 */
using System;
using WelmeVio.BA.BackupEngines.Exmerge;

namespace WelmeVio.BA.BackupEngines.Exmerge.Controls
{
	/// <summary>
	/// Summary description for RequirementInstallRequestEventArgs.
	/// </summary>
	public class RequirementInstallRequestEventArgs : EventArgs
	{
		private Requirement requirement;

		public RequirementInstallRequestEventArgs(Requirement requirement)
		{
			this.requirement = requirement;
		}

		public Requirement Requirement
		{
			get
			{
				return this.requirement;
			}
		}
	}
}
