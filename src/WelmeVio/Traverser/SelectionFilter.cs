using System;

namespace WelmeVio.Traverser
{
	/// <summary>
	/// Lets through the files a SelectionInfo includes, and the folders that are included or
	/// lead to something included. Made for the folder the walk starts at.
	/// </summary>
	[Serializable]
	public class SelectionFilter : Filter
	{
		private readonly SelectionInfo selectionInfo;

		public SelectionFilter(SelectionInfo selectionInfo)
		{
			this.selectionInfo = selectionInfo;
		}

		protected override bool FilterFile(Path.Component fileName)
		{
			return selectionInfo.Lookup(fileName).IsIncluded;
		}

		protected override bool FilterDirectory(Path.Component fileName)
		{
			var child = selectionInfo.Lookup(fileName);
			return child.IsIncluded || child.HasIncludesBelow;
		}

		protected override Filter GetSubdirectoryFilter(Path.Component fileName)
		{
			return new SelectionFilter(selectionInfo.Lookup(fileName)).Optimise(Path.Empty);
		}

		/// <summary>
		/// Where everything below is selected alike, the filter becomes True or False.
		/// </summary>
		public override Filter Optimise(Path path)
		{
			if (selectionInfo.IsUniform)
				return selectionInfo.IsIncluded ? True : False;
			return this;
		}
	}
}
