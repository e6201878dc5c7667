/*
 * Exposes a gzipped file's comment, extra header and text flag read-only. Each property casts the
 * stored base-class file back to GZippedFile and reads the value on every access.
 */
using System;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.FileSystem.Quick;

namespace WelmeVio.Data.GZip
{
	public class QuickGZipItem : AbstractQuickActionItem
	{
		internal QuickGZipItem( GZippedFile gzippedFile ) : base( gzippedFile )
		{
			// This check runs after the base constructor has already received the argument.
			if( gzippedFile == null )
				throw new ArgumentNullException( "gzippedFile" );
		}

		public string Comment
		{
			get { return ( ( GZippedFile )m_abstractFile ).Comment; }
		}

		public byte[] ExtraHeader
		{
			get { return ( ( GZippedFile )m_abstractFile ).ExtraHeader; }
		}

		public bool IsTextFile
		{
			get { return ( ( GZippedFile )m_abstractFile ).IsTextFile; }
		}
	}
}
