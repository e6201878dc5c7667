/*
 * Exposes VSS file filters: an always-copy filter, and in the wider interface include and exclude
 * filters alongside lists of exclusion and inclusion wildcard selections.
 */
using System.Collections.Generic;
using WelmeVio.Traverser;

namespace WelmeVio.Replicator
{
    public interface IVssFileAlwaysCopyManager
    {
        Filter AlwaysCopyFilter { get; }
    }

    public interface IVssFileManager : IVssFileAlwaysCopyManager
    {
        Filter IncludeFilter { get; }

        Filter ExcludeFilter { get; }

        IEnumerable<WildcardSelection> Exclusions { get; }

        IEnumerable<WildcardSelection> Inclusions { get; }
    }
}
