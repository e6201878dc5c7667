/*
 * Opens containers by name and lists the names of available containers.
 */
namespace WelmeVio.Cloud;

using System.Collections.Generic;

public interface ICloudFileProvider
{
    ICloudFileContainer GetContainer(string containerName);
    IEnumerable<string> ListContainers();
}
