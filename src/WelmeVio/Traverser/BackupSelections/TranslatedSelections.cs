/*
 * Wraps selections so that their paths are rewritten by a translator function each time they are
 * read. The include flag always comes from the wrapped selection. The directory flag can be forced
 * per wrapper. TranslatedSelections wraps a whole collection lazily, building a new
 * TranslatedSelection for each item during every enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelmeVio.Traverser.BackupSelections
{
	[Serializable]
	public class TranslatedSelection : IPathSelection
	{
		private Func<Path, Path> translator;
		private IPathSelection selection;
		/// <summary>
		/// When this is null, IsDirectory falls through to the wrapped selection's own flag.
		/// </summary>
		private bool? isDirectory;

		public TranslatedSelection(Func<Path, Path> translator, IPathSelection selection)
		{
			this.translator = translator;
			this.selection = selection;
			this.isDirectory = null;
		}

		public TranslatedSelection(Func<Path, Path> translator, IPathSelection selection, bool isDirectory)
		{
			this.translator = translator;
			this.selection = selection;
			this.isDirectory = isDirectory;
		}

		#region IPathSelection implementation

		public bool IsInclude
		{
			get
			{
				return this.selection.IsInclude;
			}
		}

		public bool IsDirectory
		{
			get
			{
				return this.isDirectory ?? this.selection.IsDirectory;
			}
		}

		public Path Path
		{
			get
			{
				// This is not cached: the translator runs again on every read. Each read therefore
				// reflects the wrapped path at that moment.
				return this.translator.Invoke(this.selection.Path);
			}
		}
		#endregion
	}

	[Serializable]
	public class TranslatedSelections : IPathSelections
	{
		private Func<Path, Path> translator;
		private IPathSelections selections;

		public TranslatedSelections(Func<Path, Path> translator, IPathSelections selections)
		{
			this.translator = translator;
			this.selections = selections;
		}

		#region IEnumerable implementation

		/// <summary>
		/// Nothing is copied up front, so later changes to the wrapped selections appear on the
		/// next enumeration.
		/// </summary>
		public IEnumerator<TranslatedSelection> GetEnumerator()
		{
			foreach (var i in this.selections)
			{
				yield return new TranslatedSelection(this.translator, i);
			}
		}
		IEnumerator<IPathSelection> IEnumerable<IPathSelection>.GetEnumerator()
		{
			foreach (var i in this)
			{
				yield return i;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
