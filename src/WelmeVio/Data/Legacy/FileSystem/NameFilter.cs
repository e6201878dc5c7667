using System;
using System.Collections;
using System.IO;
using WelmeVio.Data.Utils.Files;

namespace WelmeVio.Data.Legacy.FileSystem
{

	/// <summary>
	/// A NameFilter determines which items are matching according to a given name search pattern. 
	/// Supported wilcards are : * ? [...] [!...].
	/// </summary>
	public class NameFilter : Filter
	{
		#region Declarations and properties

		private string[] m_masks;
		private bool m_caseSensitive;

		public IEnumerable Masks
		{
			get { return m_masks; }
		}

		public bool CaseSensitive
		{
			get { return m_caseSensitive; }
		}

		#endregion Declarations and properties

		#region Methods

		/// <summary>
		/// An item matches when its name matches any one of the masks; the first hit wins.
		/// </summary>
		public override bool IsItemMatching(FileSystemItem item)
		{
			if (item == null) { throw new ArgumentNullException("item"); }

			foreach (string mask in this.Masks)
			{
				if (FileMatching.MatchName(item.Name, mask, this.CaseSensitive)) { return true; }
			}

			return false;
		}

		#endregion Methods

		#region Constructors

		public NameFilter(string mask)
			: this(mask, FilterScope.File) { }

		public NameFilter(string mask, FilterScope scope)
			: base(scope)
		{
			#region Before the call to base, check the arguments

			if (mask == null) { throw new ArgumentNullException("mask"); }
			// Only trailing whitespace is trimmed; leading spaces stay part of the mask.
			mask = mask.TrimEnd();
			if (mask.Length == 0) { throw new ArgumentException("The mask is an empty string, or contains only whitespace.", "mask"); }
			if (mask.IndexOf(Path.DirectorySeparatorChar) != -1) { throw new ArgumentException("The mask contains a path.", "mask"); }

			#endregion Before the call to base, check the arguments

			// A leading '>' turns on case-sensitive matching for every mask, e.g. ">*.TXT|*.DOC"
			// gives case-sensitive masks "*.TXT" and "*.DOC".
			if (mask.StartsWith(">"))
			{
				m_caseSensitive = true;
				mask = mask.Remove(0, 1);
			}

			m_masks = mask.Split('|');
		}

		#endregion Constructors

	}
}
