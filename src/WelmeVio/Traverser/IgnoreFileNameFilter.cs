/*
 * Passes every directory and every file except those whose name equals the given component, as
 * judged by the component's == operator.
 */
namespace WelmeVio.Traverser {
	[System.Serializable]
	public class IgnoreFileNameFilter : Filter {
		private Path.Component nameToIngore;

		public IgnoreFileNameFilter (Path.Component nameToIgnore)
		{
			nameToIngore = nameToIgnore;
		}

		protected override bool FilterDirectory (Path.Component fileName)
		{
			return true;
		}

		protected override bool FilterFile (Path.Component fileName)
		{
			return !(fileName == nameToIngore);
		}
	}
}
