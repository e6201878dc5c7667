/*
 * Base for comparers that define an order over catalogue IDs.
 */
using System.Collections.Generic;

namespace WelmeVio.FileCatalogue
{
    public abstract class CatalogueIDComparer : IComparer<CatalogueID>
    {
        public abstract int Compare(CatalogueID fv1, CatalogueID fv2);
    }
}
