/*
 * Gathers the rsync engine's backup selections (files, system, Exchange, file exclusions and VSS)
 * into one collection. Each typed property finds its entry by exact runtime type. A kind with no
 * entry yet, such as SQL, is created and added the first time its getter is read, so reading a
 * property can grow the collection.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.Rsync
{
	[ClassSettingAttribute(ClassSectionType.ClassInstance)]
	[Serializable]
	public class RsyncSelectionsCollection : SelectionsCollection, IFileSelectionsCollection, IExchangeSelectionsCollection, ISystemSelectionsCollection, IFileExclusionsSelectionsCollection, ISQLSelectionsCollection, IVssSelectionsCollection
	{
		/// <summary>
		/// The five default selection sets go to the base constructor. The exclusions getter then
		/// finds the exclusions entry so default user exclusions can be added to it.
		/// </summary>
		protected RsyncSelectionsCollection()
			: base( new BackupSelectionsBase[]
				{
					new FileSelections(),
					new SystemSelections(),
					new ExchangeServerSelections(),
					new FileExclusionSelections(),
					new VssSelections()
				} )
		{
			FileExclusionSelections.AddDefaultUserExclusions();
		}

		public RsyncSelectionsCollection(SerializationInfo info, StreamingContext context)
			: base (info,context)
		{
		}

		public FileSelections FileSelections
		{
			get { return (FileSelections) GetSelectionByType( typeof(FileSelections) ); }
			set { SetSelection( value ); }
		}

		public SystemSelections SystemSelections
		{
			get { return (SystemSelections) GetSelectionByType( typeof(SystemSelections) ); }
			set { SetSelection( value ); }
		}

		public ExchangeServerSelections ExchangeSelections
		{
			get { return (ExchangeServerSelections) GetSelectionByType( typeof(ExchangeServerSelections) ); }
			set { SetSelection( value ); }
		}

		public SQLServerSelections SQLSelections
		{
			get { return (SQLServerSelections) GetSelectionByType( typeof(SQLServerSelections) ); }
			set { SetSelection( value ); }
		}

		public FileExclusionSelections FileExclusionSelections
		{
			get { return (FileExclusionSelections) GetSelectionByType( typeof(FileExclusionSelections) ); }
			set { SetSelection( value ); }
		}

		public VssSelections VssSelections
		{
			get { return (VssSelections) GetSelectionByType( typeof(VssSelections) ); }
			set { SetSelection( value ); }
		}

		/// <summary>
		/// The comparison uses exact type equality, so a subclass instance does not match its base
		/// type. When nothing matches, a new instance is made through its parameterless constructor
		/// and added, so later calls return that same object.
		/// </summary>
		private BackupSelectionsBase GetSelectionByType( Type t )
		{
			foreach( BackupSelectionsBase s in mySelections )
			{
				if( s.GetType() == t )
				{
					return s;
				}
			}

			BackupSelectionsBase newBackupSelection = System.Activator.CreateInstance( t ) as BackupSelectionsBase;
			AddSelections( newBackupSelection );
			return newBackupSelection;
		}
	}
}
