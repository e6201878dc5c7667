/*
 * Read-only pair of strings for a destination: ContainerPath and ContainerLocation.
 */
namespace WelmeVio.FileCatalogue {

    public interface IContainerDestination {
        string ContainerPath { get; }
        string ContainerLocation { get; }
    }
}
