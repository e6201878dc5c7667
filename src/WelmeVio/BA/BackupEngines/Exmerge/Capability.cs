/*
 * Tracks whether one mailbox backup feature can be used, as a list of unmet requirements plus an
 * optional reinstaller, and turns that state into user-facing text. Requirement objects push their
 * detection results in through SetRequirementsProblem and the two SetRequirementsSuccess
 * overloads. IsAvailable, ShortProblemDescription and ProblemDescription read the same list and
 * reinstaller back. The format strings are static, assigned once in the static constructor and
 * then passed to LocalizedSettings.Load.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Globalization;
using WelmeVio.BA.Exmerge;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	[Serializable]
	[IgnoreLocalizedSettings]
	public class Capability
	{
		#region Localized Settings

		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		private static string lsRequires;

		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		private static string lsAnd;

		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		private static string lsOr;

		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		private static string lsReinstalled;

		#endregion


		string name;
		string longName;
		string providesDescription;
		List<Requirement> requirements;
		Requirement reinstaller;
		/// <summary>
		/// Chooses how several unmet requirements are joined in the text: AND when all of them are
		/// needed, OR when any one would do.
		/// </summary>
		bool requireMultiple;

		public Capability(string name, string longName, string providesDescription)
			: this(name, longName, providesDescription, false)
		{
		}

		public Capability(string name, string longName, string providesDescription, bool requireMultiple)
		{
			this.name = name;
			this.longName = longName;
			this.providesDescription = (providesDescription == null) ? string.Empty : providesDescription;
			this.requireMultiple = requireMultiple;

			this.requirements = new List<Requirement>();
		}

		static Capability()
		{
			lsRequires = "Requires {0}";
			lsAnd = "\nAND {0}";
			lsOr = "\nOR {0}";
			lsReinstalled = "{0} may be reinstalled/upgraded automatically";

			LocalizedSettings.Load(typeof(Capability));
		}

		/// <summary>
		/// Only unmet requirements make a capability unavailable; a recorded reinstaller alone
		/// leaves it available.
		/// </summary>
		public bool IsAvailable { get { return this.requirements.Count == 0; } }
		public bool HasReinstaller { get { return this.reinstaller != null; } }
		public Requirement Reinstaller { get { return this.reinstaller; } }
		public string Name { get { return this.name; } }
		public string LongName { get { return this.longName; } }
		public string ProvidesDescription { get { return this.providesDescription; } }

		/// <summary>
		/// Example: requirements with short names X and Y and requireMultiple false give "Requires
		/// X\nOR Y". With no requirements and reinstaller R, the result is "R may be
		/// reinstalled/upgraded automatically". With neither, it is empty.
		/// </summary>
		public string ShortProblemDescription
		{
			get
			{
				string description = string.Empty;
				foreach (Requirement requirement in this.requirements)
				{
					if (string.IsNullOrEmpty(description))
					{
						description = string.Format(lsRequires, requirement.ShortName);
					}
					else
					{
						if (this.RequireMultiple)
							description += string.Format(lsAnd, requirement.ShortName);
						else
							description += string.Format(lsOr, requirement.ShortName);
					}
				}
				// The reinstall sentence is used only when there are no unmet requirements, so it
				// never mixes with a "Requires" list.
				if (this.requirements.Count == 0 && this.reinstaller != null)
				{
					description = string.Format(lsReinstalled, reinstaller.ShortName);
				}
				return description;
			}
		}

		public string ProblemDescription
		{
			get
			{
				// Returns empty only when nothing is wrong and nothing will be reinstalled.
				// Otherwise it appends one "\n- help" line per requirement, so a reinstaller-only
				// capability gets just the reinstall sentence.
				if (this.IsAvailable && this.reinstaller == null)
					return string.Empty;

				string description = this.ShortProblemDescription;
				foreach (Requirement requirement in this.requirements)
				{
					description += string.Format("\n- {0}", requirement.HelpText);
				}
				return description;
			}
		}

		public Requirement[] Requirements { get { return this.requirements.ToArray(); } }
		public bool RequireMultiple { get { return this.requireMultiple; } }

		/// <summary>
		/// Appends, so repeated calls build up the list and duplicates are kept. Any reinstaller is
		/// dropped, because a problem outranks it.
		/// </summary>
		public void SetRequirementsProblem(Requirement requirement)
		{
			this.requirements.Add(requirement);
			this.reinstaller = null;
		}

		public void SetRequirementsSuccess()
		{
			this.requirements.Clear();
			this.reinstaller = null;
		}

		/// <summary>
		/// Clears the problems and records which requirement may reinstall or upgrade the feature,
		/// so ShortProblemDescription reports it.
		/// </summary>
		public void SetRequirementsSuccess(Requirement reinstaller)
		{
			this.requirements.Clear();
			this.reinstaller = reinstaller;
		}
	}
}
