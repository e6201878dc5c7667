using System;

namespace WelmeVio.Traverser
{
	/// <summary>
	/// Applies one predicate to the full path of each file; directories all pass.
	/// </summary>
	[Serializable]
	public class FilePathFilter : Filter
	{
		private Func<Path, bool> pred;

		public FilePathFilter(Func<Path, bool> pred)
		{
			this.pred = pred;
		}

		protected override bool FilterFile(Path dirPath, Path.Component fileName)
		{
			return pred(dirPath / fileName);
		}
	}
}
