/*
 * A tree node that exposes its child subtrees, its leaves and its Path. The named variant also
 * adds a component name.
 */
using System.Collections.Generic;

namespace WelmeVio.Traverser
{
    public interface ITreePart
    {
        IEnumerable<ITreePart> GetSubTrees();
        IEnumerable<ITreeLeaf> GetLeaves();
		Path GetPath();
    }

	public interface ITreePartWithName : ITreePart
	{
		Path.Component GetName();
	}

}
