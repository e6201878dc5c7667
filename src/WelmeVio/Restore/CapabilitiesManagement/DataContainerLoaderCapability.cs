/*
 * Template for container loaders. TryLoadContainer builds a fresh instance of the concrete type,
 * lets that instance Load the folder, and on success hands it back as the IDisposable whose
 * Dispose runs Unload. Subclasses override Load and Unload; the default Load fails and gives no
 * catalogue locations.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Core.CapabilitiesManagement;
using WelmeVio.Text;

namespace WelmeVio.Restore.CapabilitiesManagement
{
    public abstract class DataContainerLoaderCapability : CapabilityBase, IDataContainerLoader, IDisposable
    {
        public bool RequiresService
        {
            get
            {
                return _requiresService;
            }
        }

        public DataContainerLoaderCapability()
        {
        }
        protected DataContainerLoaderCapability(bool requiresService)
        {
            _requiresService = requiresService;
        }

        /// <summary>
        /// Loading happens on the clone, so each loaded container gets its own instance. Only the
        /// first successful folder is stored in _containerPath, and it is stored on this instance,
        /// not on the clone.
        /// </summary>
        public bool TryLoadContainer(string containerFolder, out IDisposable unloader, out IEnumerable<string> catalogueLocations, Func<string, string> passwordRequest)
        {
            var result = false;
            unloader = null;
            catalogueLocations = null;

            var clone = Clone();
            result = clone.Load(containerFolder, out catalogueLocations, passwordRequest);
            if (result)
            {
                if (StringHelper.IsNullOrEmpty(_containerPath))
                    _containerPath = containerFolder;
                unloader = clone;
            }
            return result;
        }

        protected virtual DataContainerLoaderCapability Clone()
        {
            DataContainerLoaderCapability clone = null;
            var type = GetType();
            // Activator.CreateInstance needs a public parameterless constructor on the concrete
            // type. Only _requiresService is copied to the new instance; _containerPath is not.
            clone = Activator.CreateInstance(type) as DataContainerLoaderCapability;
            if (clone != null)
            {
                clone._requiresService = RequiresService;
            }
            return clone;
        }

        protected bool _requiresService;
        protected string _containerPath;

        protected virtual bool Load(string containerFolder, out IEnumerable<string> catalogueLocations, Func<string, string> passwordRequest)
        {
            catalogueLocations = null;
            return false;
        }
        protected virtual void Unload()
        {
        }

        public void Dispose()
        {
            Unload();
        }
    }
}
