/*
 * Builds a restore-side tree of Exchange mailbox backups: a server record holds period records,
 * each period holds MailboxLocationRestoreInfo records, and MailboxRestoreInfo keeps the PST
 * outputs for one mailbox. LoadMailbox passes an output down through the levels, creating a
 * missing period or location on the way. RemoveMailbox follows the same path but creates nothing.
 * GetOverallMailboxes flattens the tree into one entry per server and mailbox ID, or per server
 * for public folders, merging outputs into the entry with the latest date. MailboxTreeLeaf shows
 * one such entry as a tree leaf and adds it to, or removes it from, Exchange mailbox selections.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.UserId;
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupSelections.MailboxRestore
{
	#region MailboxRestoreInfo hierarchy

	/// <summary>
	/// Root level, identified only by server name: Equals ignores case, and derived levels copy its
	/// server and logon through the protected copy constructor.
	/// </summary>
	[ClassSettingAttribute(ClassSectionType.NoInstanceName)]
	[Serializable]
	public class MailboxServerRestoreInfo
		: SettingsBase, ITreePart, IProvideTreeNode
	{
		#region data members

		[Setting]
		private LogonUPD logon;
		[Setting]
		private ServerInfo server;
		/// <summary>
		/// Not a persisted setting, so the period tree exists only in memory and is filled by
		/// LoadMailbox or MergePeriodsFrom.
		/// </summary>
		[NonSetting]
		private List<MailboxPeriodRestoreInfo> periodList;

		#endregion

		#region properties

		/// <summary>
		/// Returns a new array on each call, so callers cannot change the list, though the period
		/// objects in it are shared.
		/// </summary>
		public MailboxPeriodRestoreInfo[] Periods { get { return periodList.ToArray(); } }
		public ServerInfo Server { get { return server; } }
		public LogonUPD Logon { get { return logon; } set { logon = value; } }

		#endregion

		#region construction

		public MailboxServerRestoreInfo(ServerInfo server, LogonUPD logon)
		{
			this.server = server;
			periodList = new List<MailboxPeriodRestoreInfo>();
			this.logon = logon;
		}

		/// <summary>
		/// Copies only the server and logon and gives the new level its own empty period list; each
		/// derived level's constructor reaches this one.
		/// </summary>
		protected MailboxServerRestoreInfo(MailboxServerRestoreInfo serverInfo)
		{
			server = serverInfo.Server;
			logon = serverInfo.Logon;
			periodList = new List<MailboxPeriodRestoreInfo>();
		}

		/// <summary>
		/// Only the base is restored here; periodList is not a setting and starts empty after
		/// deserialization.
		/// </summary>
		public MailboxServerRestoreInfo(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			periodList = new List<MailboxPeriodRestoreInfo>();
		}

		#endregion

		/// <summary>
		/// Appends each of src's periods that is not already held, comparing it against every held
		/// period; the period objects are added as they are, not copied.
		/// </summary>
		public void MergePeriodsFrom(MailboxServerRestoreInfo src)
		{
			foreach (MailboxPeriodRestoreInfo period in src.Periods)
			{
				// don't allow duplicates
				bool exists = false;
				foreach (MailboxPeriodRestoreInfo inList in periodList)
				{
					if (inList == period)
					{
						exists = true;
						break;
					}
				}
				if (!exists)
					periodList.Add(period);
			}
		}

		/// <summary>
		/// Finds the period whose GroupingPeriod equals the output's, creating and adding one on
		/// first sight, then hands the output to it; the period override does the same one level
		/// down for locations.
		/// </summary>
		public virtual void LoadMailbox(MailboxOutputRestoreInfo output)
		{
			MailboxPeriodRestoreInfo info = GetMatchingPeriod(output);
			if (info == null)
			{
				info = new MailboxPeriodRestoreInfo(this, output.Period);
				periodList.Add(info);
			}
			info.LoadMailbox(output);
		}

		/// <summary>
		/// An output whose period is unknown is ignored, and this method never removes the period
		/// itself from the list.
		/// </summary>
		public virtual void RemoveMailbox(MailboxOutputRestoreInfo output)
		{
			MailboxPeriodRestoreInfo info = GetMatchingPeriod(output);
			if (info == null)
			{
				return;
			}
			info.RemoveMailbox(output);
		}

		private MailboxPeriodRestoreInfo GetMatchingPeriod(MailboxOutputRestoreInfo output)
		{
			return periodList.Find(
				                     delegate(MailboxPeriodRestoreInfo tryPeriod)
				                     {
					                     return tryPeriod.Period.Equals(output.Period);
				                     }
				                     );
		}

		/// <summary>
		/// Each level only forwards to its children; entries are added and merged in
		/// MailboxRestoreInfo's override.
		/// </summary>
		protected virtual void UpdateOverallMailboxes(List<MailboxRestoreInfo> list)
		{
			foreach (MailboxPeriodRestoreInfo period in periodList)
			{
				period.UpdateOverallMailboxes(list);
			}
		}

		/// <summary>
		/// Each call rebuilds the flattened list. With no mailboxes this returns DateTime.MaxValue,
		/// and GetMaxMailboxDate returns DateTime.MinValue, so an empty tree gives an inverted
		/// range rather than an error.
		/// </summary>
		public DateTime GetMinMailboxDate()
		{
			DateTime dt = DateTime.MaxValue;
			foreach (MailboxRestoreInfo info in GetOverallMailboxes())
			{
				DateTime ndt = info.MinDate;
				if (ndt < dt)
				{
					dt = ndt;
				}
			}
			return dt;
		}

		public DateTime GetMaxMailboxDate()
		{
			DateTime dt = DateTime.MinValue;
			foreach (MailboxRestoreInfo info in GetOverallMailboxes())
			{
				DateTime ndt = info.MaxDate;
				if (ndt > dt)
				{
					dt = ndt;
				}
			}
			return dt;
		}

		/// <summary>
		/// Walks the whole tree into a new list on every call; the entries are merged copies, never
		/// the tree nodes themselves.
		/// </summary>
		public MailboxRestoreInfo[] GetOverallMailboxes()
		{
			List<MailboxRestoreInfo> returnList = new List<MailboxRestoreInfo>();
			UpdateOverallMailboxes(returnList);
			return returnList.ToArray();
		}

		/// <summary>
		/// Any object of this type or a derived type with the same server name, ignoring case,
		/// passes here; the derived overrides add their own checks after calling this one.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is MailboxServerRestoreInfo))
			{
				return false;
			}
			return (
				       server.Name.ToLower() == ((MailboxServerRestoreInfo)obj).Server.Name.ToLower()
				       );
		}

		/// <summary>
		/// Hashes the ToString text, which each level extends with its own key.
		/// </summary>
		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}", server.Name);
		}

		#region ITreePart Members

		public IEnumerable<ITreeLeaf> GetLeaves()
		{
			foreach (MailboxRestoreInfo info in GetOverallMailboxes())
			{
				yield return new MailboxTreeLeaf(info);
			}
		}

		/// <summary>
		/// The path is just the server name, and GetSubTrees yields nothing, so every merged
		/// mailbox appears as a leaf directly under the server.
		/// </summary>
		public Path GetPath()
		{
			return Path.FromString(server.Name);
		}

		public IEnumerable<ITreePart> GetSubTrees()
		{
			yield break;
		}
		#endregion

		#region IProvideTreeNode Members

		public AncestorNode GetTreeNode(WelmeVio.BA.IO.DirectoryPicker.DirectoryPickerController controller)
		{
			return new ExchangeServerNode(controller, this, server);
		}

		#endregion
	}

	[ClassSettingAttribute(ClassSectionType.NoInstanceName)]
	[Serializable]
	public class MailboxPeriodRestoreInfo : MailboxServerRestoreInfo
	{

		#region data members

		/// <summary>
		/// The period is the setting for this level; like the server's periods, the location list
		/// is rebuilt in memory and starts empty in every constructor.
		/// </summary>
		[Setting]
		private GroupingPeriod period;
		[NonSetting]
		private List<MailboxLocationRestoreInfo> locationList;

		#endregion

		#region properties
		public MailboxLocationRestoreInfo[] Locations { get { return locationList.ToArray(); } }
		public GroupingPeriod Period { get { return period; } }
		#endregion

		#region construction

		public MailboxPeriodRestoreInfo(MailboxServerRestoreInfo serverInfo,
		                                GroupingPeriod period)
			: base(serverInfo)
		{
			this.period = period;
			this.locationList = new List<MailboxLocationRestoreInfo>();
		}

		protected MailboxPeriodRestoreInfo(MailboxPeriodRestoreInfo periodInfo)
			: base(periodInfo)
		{
			this.period = periodInfo.Period;
			this.locationList = new List<MailboxLocationRestoreInfo>();
		}

		public MailboxPeriodRestoreInfo(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.locationList = new List<MailboxLocationRestoreInfo>();
		}

		#endregion

		public override void LoadMailbox(MailboxOutputRestoreInfo output)
		{
			MailboxLocationRestoreInfo info = GetMatchingLocation(output);
			if (info == null)
			{
				info = new MailboxLocationRestoreInfo(this, output.Location);
				locationList.Add(info);
			}
			info.LoadMailbox(output);
		}

		public override void RemoveMailbox(MailboxOutputRestoreInfo output)
		{
			MailboxLocationRestoreInfo info = GetMatchingLocation(output);
			if (info == null)
			{
				return;
			}
			info.RemoveMailbox(output);
		}

		private MailboxLocationRestoreInfo GetMatchingLocation(MailboxOutputRestoreInfo output)
		{
			return locationList.Find(
				                        delegate(MailboxLocationRestoreInfo tryLocation)
				                        {
					                        return tryLocation.Location == output.Location;
				                        }
				                        );
		}

		protected override void UpdateOverallMailboxes(List<MailboxRestoreInfo> list)
		{
			foreach (MailboxLocationRestoreInfo location in locationList)
			{
				location.UpdateOverallMailboxes(list);
			}
		}

		/// <summary>
		/// Equal only when the server names match, per the base check, and the GroupingPeriods are
		/// equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is MailboxPeriodRestoreInfo))
			{
				return false;
			}
			if (!(base.Equals(obj)))
			{
				return false;
			}
			return (
				       period.Equals(((MailboxPeriodRestoreInfo)obj).Period)
				       );
		}

		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		/// <summary>
		/// Produces "server:period", for example "EX01:" followed by the period's own text.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}:{1}",
			                     base.ToString(),
			                     period.ToString()
			                     );
		}
	}

	[ClassSettingAttribute(ClassSectionType.NoInstanceName)]
	[Serializable]
	public class MailboxRestoreInfo : MailboxLocationRestoreInfo
	{
		#region data members

		/// <summary>
		/// A null mailbox marks the public folders entry, which IsPublicFolders reports.
		/// </summary>
		[Setting]
		private ExchangeMailbox mailbox;
		[NonSetting]
		private List<MailboxOutputRestoreInfo> outputList;

		#endregion

		#region construction

		public MailboxRestoreInfo(MailboxLocationRestoreInfo locationInfo,
		                          ExchangeMailbox mailbox)
			: base(locationInfo)
		{
			this.mailbox = mailbox;
			outputList = new List<MailboxOutputRestoreInfo>();
		}

		/// <summary>
		/// Copy used for the flattened list: the mailbox is cloned when present and the output list
		/// is copied, so outputs loaded into the copy are not added to this node's list.
		/// </summary>
		protected MailboxRestoreInfo(MailboxRestoreInfo info)
			: base(info)
		{
			if (info.Mailbox != null)
			{
				mailbox = new ExchangeMailbox(info.Mailbox);
			}
			outputList = new List<MailboxOutputRestoreInfo>(info.outputList);
		}

		public MailboxRestoreInfo(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			outputList = new List<MailboxOutputRestoreInfo>();
		}
		#endregion

		#region properties

		public ExchangeMailbox Mailbox { get { return mailbox; } }

		public bool IsPublicFolders { get { return (mailbox == null); } }

		/// <summary>
		/// Latest MaxDate over all outputs; with no outputs it stays DateTime.MinValue, and MinDate
		/// likewise stays DateTime.MaxValue.
		/// </summary>
		public virtual DateTime MaxDate
		{
			get
			{
				DateTime dt = DateTime.MinValue;
				foreach (MailboxOutputRestoreInfo info in Outputs)
				{
					if (info.MaxDate > dt)
					{
						dt = info.MaxDate;
					}
				}
				return dt;
			}
		}
		public virtual DateTime MinDate
		{
			get
			{
				DateTime dt = DateTime.MaxValue;
				foreach (MailboxOutputRestoreInfo info in Outputs)
				{
					if (info.MinDate < dt)
					{
						dt = info.MinDate;
					}
				}
				return dt;
			}
		}

		public MailboxOutputRestoreInfo[] Outputs { get { return outputList.ToArray(); } }

		#endregion

		/// <summary>
		/// Outputs are keyed by PstPath: a new path is appended, and an existing path merges the
		/// incoming output into the one already held.
		/// </summary>
		public override void LoadMailbox(MailboxOutputRestoreInfo output)
		{
			MailboxOutputRestoreInfo found = GetMatchingOutput(output);
			if (found == null)
			{
				outputList.Add(output);
				return;
			}
			found.LoadMailbox(output);
		}

		/// <summary>
		/// Nothing happens when no held output has the same PstPath.
		/// </summary>
		public override void RemoveMailbox(MailboxOutputRestoreInfo output)
		{
			MailboxOutputRestoreInfo match = GetMatchingOutput(output);
			if (match == null)
			{
				return;
			}
			outputList.Remove(output);
		}

		private MailboxOutputRestoreInfo GetMatchingOutput(MailboxOutputRestoreInfo output)
		{
			return outputList.Find(
				                      delegate(MailboxOutputRestoreInfo tryOutput)
				                      {
					                      return tryOutput.PstPath == output.PstPath;
				                      }
				                      );
		}

		/// <summary>
		/// A listed entry matches when it has the same server name, ignoring case, and the same
		/// public-folder flag. For public folders that is enough; otherwise the mailbox IDs must
		/// also match, ignoring case.
		/// </summary>
		protected override void UpdateOverallMailboxes(List<MailboxRestoreInfo> list)
		{
			MailboxRestoreInfo newInfo = null;

			foreach (MailboxRestoreInfo check in list)
			{
				if (
					check.Server.Name.ToLower() != Server.Name.ToLower() ||
					check.IsPublicFolders != IsPublicFolders
					)
				{
					continue;
				}

				if (
					check.IsPublicFolders ||
					IsPublicFolders ||
					check.Mailbox.MailboxID.ToLower() == Mailbox.MailboxID.ToLower()
					)
				{
					newInfo = check;
					break;
				}
			}

			// not found on the list
			if (newInfo == null)
			{
				// First time this mailbox is seen, so a copy is added and the list never holds a
				// tree node.
				MailboxRestoreInfo addInfo = new MailboxRestoreInfo(this);
				list.Add(addInfo);
				return;
			}

			// swap in the "newest"
			DateTime thisDate = MaxDate, existDate = newInfo.MaxDate;
			MailboxRestoreInfo keep = (thisDate > existDate) ? new MailboxRestoreInfo(this) : newInfo;
			MailboxRestoreInfo thrown = (thisDate > existDate) ? newInfo : this;
			foreach (MailboxOutputRestoreInfo output in thrown.Outputs)
			{
				keep.LoadMailbox(output);
			}
			// When this tree node wins, a copy of it replaces the entry in the list, so tree nodes
			// and list entries stay separate objects.
			if (newInfo != keep)
			{
				list.Remove(newInfo);
				list.Add(keep);
			}
		}

		public override bool Equals(object obj)
		{
			if (!(obj is MailboxRestoreInfo))
			{
				return false;
			}

			if (!(base.Equals(obj)))
			{
				return false;
			}
			MailboxRestoreInfo other = (MailboxRestoreInfo)obj;
			// Public folders equal only public folders; this check must come before MailboxID is
			// read, because Mailbox is null for them.
			if (IsPublicFolders || other.IsPublicFolders)
			{
				return IsPublicFolders && other.IsPublicFolders;
			}

			return (
				       Mailbox.MailboxID.ToLower() == other.Mailbox.MailboxID.ToLower()
				       );
		}

		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}:{1}",
			                     base.ToString(),
			                     IsPublicFolders ? "_PublicFolders_" : mailbox.MailboxID
			                     );
		}
	}

	/// <summary>
	/// Wraps one merged mailbox entry; the name, path and detail columns are fixed when the leaf is
	/// constructed.
	/// </summary>
	public class MailboxTreeLeaf : IProvideFileNode, ITreeLeaf, IHandleSelectionsBase
	{
		[WelmeVio.Globalization.LocalizedSetting]
		private static string nameHeading = "Name";
		[WelmeVio.Globalization.LocalizedSetting]
		private static string idHeading = "ID";
		[WelmeVio.Globalization.LocalizedSetting]
		private static string startHeading = "Start date";
		[WelmeVio.Globalization.LocalizedSetting]
		private static string endHeading = "End date";

		[WelmeVio.Globalization.LocalizedSetting]
		public static string lsPublicFolders = "Public Folders";

		/// <summary>
		/// Static initializers run in declaration order, so this captures the heading values at
		/// type initialization; later changes to those fields do not reach the shared array.
		/// </summary>
		private static string[] headings = new string[]
		{
			nameHeading, idHeading, startHeading, endHeading
		};

		#region IProvideFileNode Members

		public FileNode GetFileNode(AncestorNode parent)
		{
			// The parent must be an ExchangeServerNode; any other parent type makes the cast throw
			// InvalidCastException.
			return new ExchangeMailboxNode(this, (ExchangeServerNode)parent);
		}

		#endregion

		#region ITreeLeaf Members

		private string[] details;

		public string[] DetailHeadings { get { return headings; } }
		public string[] Details { get { return details; } }

		private string fullPath;
		private string imageKey;
		private string name;

		public string FullPath { get { return fullPath; } }
		public string ImageKey { get { return imageKey; } }
		public string Name { get { return name; } }
		public string ToolTipText { get { return string.Empty; } }

		public MailboxTreeLeaf(MailboxRestoreInfo mailboxInfo)
		{
			this.mailboxInfo = mailboxInfo;
			this.name = mailboxInfo.IsPublicFolders ? lsPublicFolders : mailboxInfo.Mailbox.Name;
			// Public folders use "@PublicFolders@" as the path but "_PublicFolders_" as the ID
			// column, matching MailboxRestoreInfo.ToString.
			this.fullPath = mailboxInfo.IsPublicFolders ? "@PublicFolders@" : mailboxInfo.Mailbox.Location;
			this.imageKey = "mailbox";
			// The columns follow the headings: display name, mailbox ID or the public folders
			// marker, then the earliest and latest output dates.
			details = new string[]
			{
				name,
				mailboxInfo.IsPublicFolders ? "_PublicFolders_" : mailboxInfo.Mailbox.MailboxID,
				mailboxInfo.MinDate.ToShortDateString(),
				mailboxInfo.MaxDate.ToShortDateString()
			};
		}

		private MailboxRestoreInfo mailboxInfo;
		public MailboxRestoreInfo MailboxRestoreInfo { get { return mailboxInfo; } }
		#region IHandleSelectionsBase Members

		public void AddMeToSelections(BackupSelectionsBase selections)
		{
			GetExchangeMailboxSelection(selections).AddMailbox(mailboxInfo);
		}

		/// <summary>
		/// Looks up the selection for this mailbox's server by name and creates and adds one with a
		/// new LogonUPD(true) when none exists. selections must be an ExchangeMailboxSelections, or
		/// the as-cast gives null and the lookup call throws.
		/// </summary>
		private ExchangeMailboxSelection GetExchangeMailboxSelection(BackupSelectionsBase selections)
		{
			ExchangeMailboxSelections exchangeSelections = selections as ExchangeMailboxSelections;
			ExchangeMailboxSelection sel;
			if (!exchangeSelections.TryGetExchangeMailboxSelectionByServerName(mailboxInfo.Server.Name, out sel))
			{
				sel = new ExchangeMailboxSelection(new ExchangeServer(mailboxInfo.Server, new LogonUPD(true)));
				exchangeSelections.AddSelection(sel);
			}

			return sel;
		}

		/// <summary>
		/// Removal also creates an empty selection for the server first if none exists.
		/// </summary>
		public void RemoveMeFromSelection(BackupSelectionsBase selections)
		{
			GetExchangeMailboxSelection(selections).RemoveMailbox(mailboxInfo);
		}

		#endregion

		#endregion ITreeLeaf Members
	}


	#endregion
}
