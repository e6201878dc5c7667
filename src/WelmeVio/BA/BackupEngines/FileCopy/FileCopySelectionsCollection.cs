/*
 * Groups the File Copy engine's backup selections and exposes each kind through a typed property
 * built on one lookup. Each getter calls GetSelectionByType, which returns the first held
 * selection whose exact runtime type matches, or else creates one with Activator.CreateInstance,
 * adds it through AddSelections and returns it, so a getter does not return null for a missing
 * kind. Setters hand the value to SetSelection. The protected constructor seeds five kinds and
 * then adds default user exclusions.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;


namespace WelmeVio.BA.BackupEngines.FileCopy {
	/// <summary>
	/// A Collection for holding the backup selections for the File Copy engine.
	/// </summary>
	[Serializable, ClassSetting( ClassSectionType.Computer )]
	public class FileCopySelectionsCollection : SelectionsCollection,
		IFileSelectionsCollection, IExchangeSelectionsCollection, ISystemSelectionsCollection, IFileExclusionsSelectionsCollection, ISQLSelectionsCollection, IVssSelectionsCollection {
		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		protected FileCopySelectionsCollection()
			: base( new BackupSelectionsBase[] { new FileSelections(), new SystemSelections(), new ExchangeServerSelections(), new FileExclusionSelections(), new VssSelections() } ) {
			// This reads the FileExclusionSelections property, so it goes through
			// GetSelectionByType like any other getter.
			FileExclusionSelections.AddDefaultUserExclusions();
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">The SerializationInfo from the serialized stream.</param>
		/// <param name="context">The StreamingContext from the serialized stream.</param>
		public FileCopySelectionsCollection( SerializationInfo info, StreamingContext context )
			: base( info, context ) {
		}
		#endregion Constructors

		#region IFileSelections Members
		public FileSelections FileSelections {
			get {
				return (FileSelections)GetSelectionByType( typeof( FileSelections ) );
			}
			set {
				SetSelection( value );
			}
		}
		#endregion IFileSelections Members

		#region ISystemSelectionsCollection Members
		public SystemSelections SystemSelections {
			get {
				return (SystemSelections)GetSelectionByType( typeof( SystemSelections ) );
			}
			set {
				SetSelection( value );
			}
		}
		#endregion ISystemSelectionsCollection Members

		#region IExchangeSelectionsCollection Members
		public ExchangeServerSelections ExchangeSelections {
			get {
				return (ExchangeServerSelections)GetSelectionByType( typeof( ExchangeServerSelections ) );
			}
			set {
				SetSelection( value );
			}
		}
		#endregion IExchangeSelectionsCollection Members

		#region ISQLSelectionsCollection Members
		/// <summary>
		/// SQL Server selections are not among the five seeded kinds, so on a new collection the
		/// first read of this property creates and adds them.
		/// </summary>
		public SQLServerSelections SQLSelections {
			get {
				return (SQLServerSelections)GetSelectionByType( typeof( SQLServerSelections ) );
			}
			set {
				SetSelection( value );
			}
		}
		#endregion ISQLSelectionsCollection Members

		#region IExclusionsSelectionsCollection Members
		public FileExclusionSelections FileExclusionSelections {
			get {
				return (FileExclusionSelections)GetSelectionByType( typeof( FileExclusionSelections ) );
			}
			set {
				SetSelection( value );
			}
		}
		#endregion IExclusionsSelectionsCollection Members

		#region IVssSelectionsCollection Members
		public VssSelections VssSelections {
			get {
				return (VssSelections)GetSelectionByType( typeof( VssSelections ) );
			}
			set {
				SetSelection( value );
			}
		}
		#endregion IVssSelectionsCollection Members

		#region Utilities

		private BackupSelectionsBase GetSelectionByType( Type t ) {
			BackupSelectionsBase newSelection;

			foreach( BackupSelectionsBase selection in mySelections ) {
				// Types are compared exactly, so an instance of a subclass of t does not match,
				// and a new instance of t is added beside it.
				if( selection.GetType() == t ) {
					return selection;
				}
			}

			// t needs a public parameterless constructor, and the as cast yields null if the
			// created object is not a BackupSelectionsBase.
			newSelection = Activator.CreateInstance( t ) as BackupSelectionsBase;
			this.AddSelections( newSelection );

			return newSelection;
		}

		#endregion Utilities
	}
}
