/*
 * Limits files by depth: each subdirectory gets a filter with maxDepth - 1, and files pass only
 * while that value is positive, so maxDepth 1 passes only top-level files.
 */
namespace WelmeVio.Traverser {
	[System.Serializable]
	public class DepthBoundedFilter : Filter {
		private int maxDepth;

		public DepthBoundedFilter (int maxDepth)
		{
			this.maxDepth = maxDepth;
		}

		protected override bool FilterFile (Path.Component fileName)
		{
			return maxDepth > 0;
		}

		protected override Filter GetSubdirectoryFilter (Path.Component fileName)
		{
			return new DepthBoundedFilter(maxDepth - 1);
		}
	}
}
