/*
 * Maps a path forward with TranslatePath and back with ReverseTranslatePath.
 */
using WelmeVio.Traverser;

namespace WelmeVio.Replicator
{
    public interface IPathTranslator
    {
        Path TranslatePath(Path path);

        Path ReverseTranslatePath(Path path);
    }
}
