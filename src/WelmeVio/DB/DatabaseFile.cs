/*
 * Base for one database file; subclasses report its type and path.
 */
using System;

namespace WelmeVio.DB
{
	[Serializable]
	public abstract class DatabaseFile
	{
		public abstract DatabaseFileType DatabaseFileType
		{
			get;
		}
		public abstract string FilePath
		{
			get;
		}
	}
}
