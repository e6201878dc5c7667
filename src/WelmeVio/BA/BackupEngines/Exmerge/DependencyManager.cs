/*
 * Works out which mailbox backup features this machine can provide for a requested feature set.
 * Detect rebuilds four requirement objects, marks the ones the request needs, runs each one's
 * detection and lets it write into a fresh capabilities object, then returns ReadyToGo.
 * Requirements and Warnings later read the same list under the same lock and return only the
 * required entries. Before Detect runs, the list is empty, every capability is available and no
 * feature is requested.
 */
using System;
using System.Collections.Generic;

using WelmeVio.Globalization;
using WelmeVio.BA.Exmerge;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	[Serializable]
	public class DependencyManager : BaseMailboxComponent
	{
		private string systemDescription;
		private string whyNotReadyToGoDescription;

		MailboxEngineFeatures requestedFeatures;
		MailboxEngineCapabilities capabilities;
		List<Requirement> requirements;

		public string SystemDescription { get { return this.systemDescription; } }
		public string WhyNotReadyToGoDescription { get { return this.whyNotReadyToGoDescription; } }

		/// <summary>
		/// Checks Exchange PST before Unicode PST and reports only the first one that is not
		/// available. whyNotReadyToGoDescription is written only on the false path.
		/// </summary>
		public bool ReadyToGo
		{
			get
			{
				Capability unreadyCapability = null;

				if (this.requestedFeatures.RequireExchangePST && !this.capabilities.ExchangePST.IsAvailable)
					unreadyCapability = this.capabilities.ExchangePST;
				else if (this.requestedFeatures.RequireUnicodePST && !this.capabilities.UnicodePST.IsAvailable)
					unreadyCapability = this.capabilities.UnicodePST;

				if (unreadyCapability != null)
				{
					whyNotReadyToGoDescription = string.Format("{0}: {1}", unreadyCapability.Name, unreadyCapability.ProblemDescription);
					return false;
				}

				return true;
			}
		}

		public MailboxEngineCapabilities Capabilities { get { return this.capabilities; } }

		public Requirement[] Requirements
		{
			get
			{
				List<Requirement> neededRequirements;
				// The lock keeps readers from seeing the list while Detect clears and refills it.
				lock (this.requirements)
				{
					neededRequirements = this.requirements.FindAll(delegate(Requirement requirement) { return requirement.Required; });
				}
				return neededRequirements.ToArray();
			}
		}

		public string[] Warnings
		{
			get
			{
				List<string> warningList = new List<string>();

				lock (this.requirements)
				{
					foreach (Requirement requirement in this.requirements)
					{
						if (requirement.Required)
							warningList.AddRange(requirement.Warnings);
					}
				}
				return warningList.ToArray();
			}
		}


		public DependencyManager()
		{
			this.capabilities = new MailboxEngineCapabilities();
			this.requirements = new List<Requirement>();
			this.requestedFeatures = new MailboxEngineFeatures();
		}


		public bool Detect(MailboxEngineFeatures requestedFeatures)
		{
			this.requestedFeatures = requestedFeatures;

			// Builds a line such as "<Windows version> (64bit)" from the component's Windows
			// information.
			this.systemDescription = string.Format("{0} ({1})", LocalizedEnums.ToString(this.WindowsInfoProvider.WindowsVersion), this.WindowsInfoProvider.Is64Bit ? "64bit" : "32bit");

			lock (this.requirements)
			{
				this.requirements.Clear();

				ExbackupRequirement exbackupRequirement = new ExbackupRequirement(this);
				Exchange2007MAPIRequirement mapiRequirement = new Exchange2007MAPIRequirement(this);
				ModernOutlookRequirement modernOutlookRequirement = new ModernOutlookRequirement(this);
				Exchange2007ManagementToolsRequirement tools2007Requirement = new Exchange2007ManagementToolsRequirement(this);

				// This order is the order in which Detect and UpdateCapabilities run below.
				this.requirements.AddRange(new Requirement[] { exbackupRequirement, modernOutlookRequirement, mapiRequirement, tools2007Requirement });

				if (requestedFeatures.RequireExchangePST)
				{
					// MAPI is detected early so its Possible flag is known before the required
					// flags are set. It and the built-in backup component become required only
					// when the MAPI client can be installed here.
					mapiRequirement.Detect(requestedFeatures);
					if (mapiRequirement.Possible)
					{
						mapiRequirement.Required = true;
						exbackupRequirement.Required = true;
					}
				}
				if (requestedFeatures.RequirePublicFolders)
				{
					exbackupRequirement.Required = true;
				}
				if (requestedFeatures.RequireUnicodePST)
				{
					modernOutlookRequirement.Required = true;
					exbackupRequirement.Required = true;
				}
				if (requestedFeatures.RequireAutoMailboxRights2007)
				{
					tools2007Requirement.Required = true;
				}

				// A new capabilities object is needed because SetRequirementsProblem appends.
				// Reusing the old one would carry problems over from an earlier run.
				this.capabilities = new MailboxEngineCapabilities();
				// Every requirement is detected and updates the capabilities, whether or not it is
				// required, so the capabilities describe the whole machine.
				foreach (Requirement requirement in this.requirements)
				{
					requirement.Detect(requestedFeatures);
					requirement.UpdateCapabilities(this.capabilities);
				}
			}

			return this.ReadyToGo;
		}
	}
}
