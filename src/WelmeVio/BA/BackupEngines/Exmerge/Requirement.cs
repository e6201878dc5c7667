/*
 * Base class for one installable prerequisite of the mailbox backup engine. Subclasses fill the
 * protected detection fields in Detect and then write their result into a capability in
 * UpdateCapabilities; DependencyManager calls them in that order. The public properties expose
 * whatever the last Detect left. Required is set from outside, and CompareTo gives a display
 * order.
 */
using System;
using System.Windows.Forms;

using WelmeVio.Globalization;
using WelmeVio.BA.Exmerge;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	[Serializable]
	[IgnoreLocalizedSettings]
	public abstract class Requirement : BaseMailboxComponent, IComparable
	{
		#region Localized settings

		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string lsCantInstall;

		#endregion


		protected bool required;
		protected bool installed;
		protected bool possible;
		protected bool canInstallAutomatically;
		protected bool canUninstallAutomatically;
		protected string installLink;
		protected string impossibleLink;
		protected string helpText;


		public Requirement()
			: base()
		{
		}


		public Requirement(BaseMailboxComponent component)
			: base(component)
		{
		}


		static Requirement()
		{
			lsCantInstall = "Cannot automatically install {0}";

			LocalizedSettings.Load(typeof(Requirement));
		}


		#region Object properties

		public bool Required { get { return this.required; } set { this.required = value; } }

		#endregion


		#region Detector properties

		public bool Installed { get { return this.installed; } }
		public bool Possible { get { return this.possible; } }
		public bool CanInstallAutomatically { get { return this.canInstallAutomatically; } }
		public bool CanUninstallAutomatically { get { return this.canUninstallAutomatically; } }
		public string InstallLink { get { return this.installLink; } }
		public string ImpossibleLink { get { return this.impossibleLink; } }

		/// <summary>
		/// Example: if installed, the action is available only when uninstall is automatic. If not
		/// possible, it needs an impossibleLink. If possible and automatic install is allowed, it
		/// is available. Otherwise it needs an installLink.
		/// </summary>
		public virtual bool IsActionEnabled
		{
			get
			{
				if (this.Installed)
					return this.CanUninstallAutomatically;
				else if (!this.Possible)
					return !string.IsNullOrEmpty(this.impossibleLink);
				else if (this.CanInstallAutomatically)
					return true;
				else
					return !string.IsNullOrEmpty(this.installLink);
			}
		}

		public virtual string HelpText { get { return this.helpText; } }
		public virtual string ShortName { get { return this.DisplayText; } }

		public abstract string DisplayText { get; }

		public abstract string[] Capabilities { get; }

		public abstract string[] Warnings { get; }

		/// <summary>
		/// Subclasses that cannot install throw NotSupportedException, with the type name in the
		/// message.
		/// </summary>
		public virtual void Install(IWin32Window owner)
		{
			throw new NotSupportedException(string.Format(lsCantInstall, this.GetType().FullName));
		}

		#endregion


		public abstract void Detect(MailboxEngineFeatures requestedFeatures);
		public abstract void UpdateCapabilities(MailboxEngineCapabilities capabilities);


		/// <summary>
		/// Sort order: installed before not installed, then possible before impossible, then
		/// non-automatic install before automatic install, then non-automatic uninstall before
		/// automatic uninstall, and finally by DisplayText.
		/// </summary>
		public int CompareTo(object obj)
		{
			Requirement requirement = obj as Requirement;
			// A null argument compares equal.
			if (obj == null) return 0;

			if (this.installed != requirement.installed)
			{
				if (!this.installed)
					return 1;
				return -1;
			}

			if (this.possible != requirement.possible)
			{
				if (!this.possible)
					return 1;
				return -1;
			}

			// Here the sign is reversed compared with the checks above: the requirement without
			// automatic install sorts first.
			if (this.canInstallAutomatically != requirement.canInstallAutomatically)
			{
				if (!this.canInstallAutomatically)
					return -1;
				return 1;
			}

			if (this.canUninstallAutomatically != requirement.canUninstallAutomatically)
			{
				if (!this.canUninstallAutomatically)
					return -1;
				return 1;
			}

			return string.Compare(this.DisplayText, requirement.DisplayText);
		}
	}
}
