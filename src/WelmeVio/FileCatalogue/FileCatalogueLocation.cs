/*
 * Two-value choice between Local and Destination for a file catalogue.
 */
namespace WelmeVio.FileCatalogue
{
    public enum FileCatalogueLocation
    {
        Local,
        Destination
    }
}
