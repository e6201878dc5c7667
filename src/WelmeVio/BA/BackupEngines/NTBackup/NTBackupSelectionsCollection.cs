/*
 * Groups the selection sets an NTBackup job uses and exposes each one through a typed property.
 * Every getter goes through GetSelectionByType, which returns the stored set of exactly that type.
 * If no such set exists yet, it creates one, adds it to the collection and returns it, so a read
 * can grow the collection. Setters pass the new set to the base SetSelection.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Settings;

using WelmeVio.BA.BackupSelections;

namespace WelmeVio.BA.BackupEngines.NTBackup
{
	[Serializable()]
	[ClassSetting(ClassSectionType.SettingNameAsBaseKey)]
	public class NTBackupSelectionsCollection : SelectionsCollection, IFileSelectionsCollection, IExchangeSelectionsCollection, ISystemSelectionsCollection, IFileExclusionsSelectionsCollection, ISQLSelectionsCollection
	{
		/// <summary>
		/// Starts with file, system, Exchange and file-exclusion sets; the SQL and SharePoint sets
		/// appear only when their getters first run.
		/// </summary>
		public NTBackupSelectionsCollection() : base(new BackupSelectionsBase[] {new FileSelections(), new SystemSelections(), new ExchangeServerSelections(), new FileExclusionSelections()})
		{
		}

		public NTBackupSelectionsCollection(SerializationInfo info, StreamingContext context) : base (info, context)
		{}


		#region IFileSelectionsCollection Members

		public FileSelections FileSelections
		{
			get 
			{
				return (FileSelections) this.GetSelectionByType(typeof(FileSelections));
			}

			set 
			{
				base.SetSelection(value);
			}
		}

		#endregion

		#region ISystemSelectionsCollection Members

		public SystemSelections SystemSelections
		{
			get 
			{
				return (SystemSelections) this.GetSelectionByType(typeof(SystemSelections));
			}

			set 
			{
				base.SetSelection(value);
			}
		}
		#endregion

		#region IExchangeSelectionsCollection Members

		public ExchangeServerSelections ExchangeSelections
		{
			get 
			{
				return (ExchangeServerSelections) this.GetSelectionByType(typeof(ExchangeServerSelections));
			}

			set 
			{
				base.SetSelection(value);
			}
		}


		#endregion

		#region ISQLSelectionsCollection Members
		public SQLServerSelections SQLSelections
		{
			get 
			{
				return (SQLServerSelections) this.GetSelectionByType(typeof(SQLServerSelections));
			}

			set 
			{
				base.SetSelection(value);
			}
		}

		#endregion

		#region IFileExclusionsSelectionsCollection Members

		public FileExclusionSelections FileExclusionSelections
		{
			get 
			{
				return (FileExclusionSelections) this.GetSelectionByType(typeof(FileExclusionSelections));
			}

			set 
			{
				base.SetSelection(value);
			}
		}

		#endregion

		#region ISharePointSelectionsCollection Members

		public SharePointSelections SharePointSelections
		{
			get 
			{
				return (SharePointSelections) this.GetSelectionByType(typeof(SharePointSelections));
			}

			set 
			{
				base.SetSelection(value);
			}
		}

		#endregion

		private BackupSelectionsBase GetSelectionByType(Type t)
		{
			foreach (BackupSelectionsBase selection in this.mySelections)
			{
				// Matches the exact type only: an instance of a subclass of t does not match, so a
				// new t would be added next to it.
				if (selection.GetType() == t)
					return selection;
			}
			// Needs t to have a public parameterless constructor. The new set is added before it
			// is returned, so later reads find it.
			BackupSelectionsBase newSelection = System.Activator.CreateInstance(t) as BackupSelectionsBase;
			this.AddSelections(newSelection);
			return newSelection;
		}
	}
}
