/*
 * Read-only display data for a tree leaf: its name, path, detail columns, image and tooltip.
 */
namespace WelmeVio.Traverser
{
    public interface ITreeLeaf
    {
		string Name {get;}
		string FullPath {get;}

		string[] DetailHeadings { get; }
        string [] Details { get; }

        string ImageKey { get; }
        string ToolTipText { get; }
    }
}
