/*
 * Empty file dictionary whose Union returns the other dictionary unchanged, since it adds nothing.
 */
using System.Collections.Generic;

namespace WelmeVio.Traverser
{
	public class FileDictionaryEmpty : Dictionary<Path.Component, FileInfo>, Traverser.IFileDictionary
	{
		public FileDictionaryEmpty() : base() { }

		public Traverser.IFileDictionary Union(Traverser.IFileDictionary other)
		{
			return other;
		}
	}
}
