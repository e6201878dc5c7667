using System;
using System.Runtime.Serialization;

using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSelections
{
	/// <summary>
	/// The selections of the file protection engines (file copy, rsync, image, cloud): files,
	/// system state, Exchange, exclusions, SQL Server and VSS writers, one set of each. It takes
	/// the place of the engines' older FileCopySelectionsCollection, whose sets the upgrades move
	/// across by reference.
	/// </summary>
	[Serializable, ClassSetting( ClassSectionType.Computer )]
	public class FileProtectionSelectionsCollection : SelectionsCollection,
		IFileSelectionsCollection, IExchangeSelectionsCollection, ISystemSelectionsCollection, IFileExclusionsSelectionsCollection, ISQLSelectionsCollection, IVssSelectionsCollection
	{
		/// <summary>
		/// A new collection starts with the default user exclusions; a deserialized one keeps the
		/// exclusions it was saved with.
		/// </summary>
		public FileProtectionSelectionsCollection()
			: base( new BackupSelectionsBase[] { new FileSelections(), new SystemSelections(), new ExchangeServerSelections(), new FileExclusionSelections(), new VssSelections() } )
		{
			FileExclusionSelections.AddDefaultUserExclusions();
		}

		public FileProtectionSelectionsCollection( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}

		public FileSelections FileSelections
		{
			get { return (FileSelections)GetSelectionByType( typeof( FileSelections ) ); }
			set { SetSelection( value ); }
		}

		public SystemSelections SystemSelections
		{
			get { return (SystemSelections)GetSelectionByType( typeof( SystemSelections ) ); }
			set { SetSelection( value ); }
		}

		public ExchangeServerSelections ExchangeSelections
		{
			get { return (ExchangeServerSelections)GetSelectionByType( typeof( ExchangeServerSelections ) ); }
			set { SetSelection( value ); }
		}

		/// <summary>
		/// Not in the initial sets: the first read adds an empty one.
		/// </summary>
		public SQLServerSelections SQLSelections
		{
			get { return (SQLServerSelections)GetSelectionByType( typeof( SQLServerSelections ) ); }
			set { SetSelection( value ); }
		}

		public FileExclusionSelections FileExclusionSelections
		{
			get { return (FileExclusionSelections)GetSelectionByType( typeof( FileExclusionSelections ) ); }
			set { SetSelection( value ); }
		}

		public VssSelections VssSelections
		{
			get { return (VssSelections)GetSelectionByType( typeof( VssSelections ) ); }
			set { SetSelection( value ); }
		}

		/// <summary>
		/// The set of exactly that type (a subclass does not match); when there is none, a new
		/// empty one is added and returned.
		/// </summary>
		private BackupSelectionsBase GetSelectionByType( Type t )
		{
			foreach( BackupSelectionsBase b in mySelections )
			{
				if( b.GetType() == t )
				{
					return b;
				}
			}

			BackupSelectionsBase res = (BackupSelectionsBase)Activator.CreateInstance( t );
			this.AddSelections( res );
			return res;
		}
	}
}
