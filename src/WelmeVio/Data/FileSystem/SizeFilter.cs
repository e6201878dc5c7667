/*
 * Matches files whose size lies between MinSize and MaxSize, with both bounds included; the scope
 * is set to File at construction.
 */
using System;

namespace WelmeVio.Data.FileSystem
{

	/// <summary>
	/// A SizeFilter determines which items are matching according to a given minimum and maximum size.
	/// </summary>
	public class SizeFilter : Filter
	{
		#region Declarations and properties

		private long m_minSize;
		private long m_maxSize;

		public long MinSize
		{
			get { return m_minSize; }
		}

		public long MaxSize
		{
			get { return m_maxSize; }
		}

		#endregion Declarations and properties

		#region Methods

		public override bool IsItemMatching(FileSystemItem item)
		{
			if (item == null) { throw new ArgumentNullException("item"); }

			// With bounds 10 and 20, sizes 10 and 20 match and 21 does not, and when minSize is
			// greater than maxSize nothing matches; the item is cast to AbstractFile to read Size.
			return ((((AbstractFile)item).Size >= this.MinSize)
					&& (((AbstractFile)item).Size <= this.MaxSize));
		}

		#endregion Methods

		#region Constructors

		public SizeFilter(long minSize, long maxSize)
			: base(FilterScope.File)
		{
			m_minSize = minSize;
			m_maxSize = maxSize;
		}

		#endregion Constructors

	}
}
