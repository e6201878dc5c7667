/*
 * Combines two filters into one: AndFilter accepts a file or directory only when both inner
 * filters accept it, and OrFilter when either does. Each builds a subdirectory's filter by joining
 * the two inner filters' subdirectory filters with the Filter type's & or | operator.
 */
using System;
using System.IO;

namespace WelmeVio.Traverser
{
	[Serializable]
	public class BinaryNestedFilter : NestedFilter
	{
		/// <summary>
		/// Second operand; the first is handed to the NestedFilter base constructor.
		/// </summary>
		protected Filter filter2;
		
		protected BinaryNestedFilter( Filter filter1, Filter filter2 )
			: base( filter1 )
		{
			this.filter2 = filter2;
		}
	}

	[Serializable]
	public class AndFilter : BinaryNestedFilter
	{
		public AndFilter( Filter filter1, Filter filter2 )
			: base( filter1, filter2 )
		{
		}

		public override bool FilterFile(Path dirPath, Path.Component fileName, FileInfo fileInfo)
		{
			// Short-circuits, so filter2 is not consulted once filter1 rejects the file.
			return filter1.FilterFile( dirPath, fileName, fileInfo )
				&& filter2.FilterFile( dirPath, fileName, fileInfo );
		}

		public override bool FilterDirectory(Path dirPath, Path.Component fileName, FileInfo fileInfo)
		{
			return filter1.FilterDirectory( dirPath, fileName, fileInfo)
				&& filter2.FilterDirectory( dirPath, fileName, fileInfo);
		}

		public override Filter GetSubdirectoryFilter( Path.Component fileName, FileInfo fileInfo )
		{
			// Both subdirectory filters are always computed, because & here is an operator on
			// Filter values, not a short-circuit test.
			return filter1.GetSubdirectoryFilter( fileName, fileInfo ) & filter2.GetSubdirectoryFilter( fileName, fileInfo );
		}
	}

	[Serializable]
	public class OrFilter : BinaryNestedFilter
	{
		public OrFilter( Filter filter1, Filter filter2 )
			: base( filter1, filter2 )
		{
		}

		public override bool FilterFile(Path dirPath, Path.Component fileName, FileInfo fileInfo)
		{
			// filter2 runs only when filter1 rejects, so a true from filter1 decides alone.
			return filter1.FilterFile( dirPath, fileName, fileInfo )
				|| filter2.FilterFile( dirPath, fileName, fileInfo );
		}

		public override bool FilterDirectory(Path dirPath, Path.Component fileName, FileInfo fileInfo)
		{
			return filter1.FilterDirectory( dirPath, fileName, fileInfo)
				|| filter2.FilterDirectory( dirPath, fileName, fileInfo);
		}

		public override Filter GetSubdirectoryFilter( Path.Component fileName, FileInfo fileInfo )
		{
			return filter1.GetSubdirectoryFilter( fileName, fileInfo ) | filter2.GetSubdirectoryFilter( fileName, fileInfo );
		}
	}
}
