using System.Collections.Generic;
using System.Linq;
using WelmeVio.Replicator;
using WelmeVio.Traverser;

namespace WelmeVio.BA.CloudCity
{
    /// <summary>
    /// Maps paths under each source folder of a mapping to the same place under its target
    /// folder, and back. The deepest source folder that holds a path wins; a path under none of
    /// them is returned as it is.
    /// </summary>
    public class SimplePathTranslator : IPathTranslator
    {
        private readonly KeyValuePair<Path, Path>[] _mapping;

        public SimplePathTranslator(IDictionary<Path, Path> sourceToTarget)
        {
            _mapping = sourceToTarget.ToArray();
        }

        private static Path Translate(Path path, IEnumerable<KeyValuePair<Path, Path>> mapping)
        {
            var match = mapping
                .Where(m => path.IsSubPathOrEqual(m.Key))
                .OrderByDescending(m => m.Key.Components.Count)
                .Select(m => (KeyValuePair<Path, Path>?)m)
                .FirstOrDefault();
            if (match == null)
            {
                return path;
            }
            return match.Value.Value.ApplyRelative(path.RelativeTo(match.Value.Key));
        }

        public Path TranslatePath(Path path)
        {
            return Translate(path, _mapping);
        }

        public Path ReverseTranslatePath(Path path)
        {
            return Translate(path, _mapping.Select(m => new KeyValuePair<Path, Path>(m.Value, m.Key)));
        }
    }
}
