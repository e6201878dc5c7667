/*
 * Contract for loading a container folder: it returns success, the catalogue locations and a
 * disposable that unloads the container, and it is given passwordRequest.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.Restore.CapabilitiesManagement
{
    public interface IDataContainerLoader
    {
        bool RequiresService { get; }
        bool TryLoadContainer(string containerFolder, out IDisposable unloader, out IEnumerable<string> catalogueLocations, Func<string, string> passwordRequest);
    }
}
