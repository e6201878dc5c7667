/*
 * Pairs a name with a list of unsigned numbers; because this is a struct, copies share the same
 * list.
 */
using WelmeVio.Traverser;
using System.Collections.Generic;

namespace WelmeVio.FileCatalogue.Searchable.Indexes
{
    public struct UniqueNameAndReferences
    {
        public string Name;
        public List<uint> References;
    }
}
