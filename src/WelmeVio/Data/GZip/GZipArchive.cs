/*
 * Exposes a gzip file as a folder and forwards its settings and batch updates to a gzip storage
 * handler. The static properties change process-wide defaults held in static members of the
 * handler classes, while TempFolder changes only this archive's handler. The update overloads pass
 * the handler either no session or one built from the supplied events, this archive and the user
 * data.
 */
using System;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils;
using WelmeVio.Data.Utils.Storage;

namespace WelmeVio.Data.GZip
{
	public class GZipArchive : GZippedFolder, IBatchUpdateable
	{
		public GZipArchive( AbstractFile gzipFile ) : 
			base( gzipFile ) {}
		public GZipArchive( FileSystemEvents events, object userData, 
			AbstractFile gzipFile ) : base( events, userData, gzipFile ) {}


		internal GZipArchive( GZipStorageHandler handler ) : 
			base( handler ) {}

		#region Static stuff

		static public bool AllowMultipleFiles
		{
			get { return GZipStorageHandler.AllowMultipleFiles; }
			set { GZipStorageHandler.AllowMultipleFiles = value; }
		}

		/// <summary>
		/// The new modifier hides the inherited member, and the setter writes a static default on
		/// StorageHandler.
		/// </summary>
		static new public AbstractFolder DefaultTempFolder
		{
			get { return StorageHandler.DefaultTempFolder; }
			set { StorageHandler.DefaultTempFolder = value; }
		}

		#endregion

		new public AbstractFolder TempFolder
		{
			get { return GZipHandler.TempFolder; }
			set { GZipHandler.TempFolder = value; }
		}

		#region IBatchUpdateable Members

		public void BeginUpdate()
		{
			GZipHandler.BeginUpdate( null );
		}

		/// <summary>
		/// A null events argument throws here rather than falling back to the session-less
		/// overload.
		/// </summary>
		public void BeginUpdate( FileSystemEvents events, object userData )
		{
			if( events == null )
				throw new ArgumentNullException( "events" );

			GZipHandler.BeginUpdate( events.CreateSession( this, userData ) );
		}

		public void EndUpdate()
		{
			GZipHandler.EndUpdate( null );
		}

		public void EndUpdate( FileSystemEvents events, object userData )
		{
			if( events == null )
				throw new ArgumentNullException( "events" );

			GZipHandler.EndUpdate( events.CreateSession( this, userData ) );
		}

		/// <summary>
		/// Returning this lets base-class code route batch updates through the overloads above.
		/// </summary>
		override protected IBatchUpdateable BatchUpdateable
		{
			get { return this; }
		}

		#endregion
	}
}
