using System.Linq;

namespace WelmeVio.Traverser
{
    public static class PathExtensions
	{
		/// <summary>
		/// Whether a component starts or ends with a space or ends with a dot
		/// </summary>
        public static bool IsInvalidSpaceDotSyntax(this Path.Component c)
		{
			// An empty component is never reported as invalid.
			if (c.IsEmpty)
				return false;
            // For example " a", "a " and "a." are flagged, while "a.b" is not.
            return c.Name.StartsWith(" ") || c.Name.EndsWith(" ") || c.Name.EndsWith(".");
        }

		/// <summary>
		/// Whether a path contains a component that starts or ends with a space or ends with a dot. Always false for empty path.
		/// </summary>
        public static bool IsInvalidSpaceDotSyntax(this Path path)
        {
			// A null path is treated as empty and returns false.
			if (path?.IsEmpty ?? true)
				return false;
            return path.Components.Any(c => c.IsInvalidSpaceDotSyntax());
        }

		/// <summary>
		/// Whether a file or a directory is at the path.
		/// </summary>
        public static bool Exists(this Path path)
        {
            return System.IO.File.Exists(path.LogicalPath) || System.IO.Directory.Exists(path.LogicalPath);
        }

    }
}
