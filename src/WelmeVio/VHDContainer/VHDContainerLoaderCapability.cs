using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Logging;
using WelmeVio.Restore.CapabilitiesManagement;
using WelmeVio.Text;
using WelmeVio.WMI;
using MountToolLib;
using MountToolLib.Mountables;

namespace WelmeVio.VHDContainer
{
    /// <summary>
    /// Capability for loading a VHD container.
    /// </summary>
    public class VHDContainerLoaderCapability: DataContainerLoaderCapability
    {
        /// <summary>
        /// Mountable that represents the VHD that is the identified data container.
        /// </summary>
        MountableDrive _mountable;

        /// <summary>
        /// Creates a new instance of <see cref="VHDContainerLoaderCapability"/>.
        /// </summary>
        public VHDContainerLoaderCapability(): base(true)
        {
        }

        /// <summary>
        /// Load the VHD container.
        /// </summary>
        /// <param name="containerFolder">Folder in which the VHD container is located.</param>
        /// <param name="catalogueLocations">If the load succeed, must contains the set of disks catalogue file paths.</param>
        /// <param name="passwordRequest">Function called to request a password given a password identifier. The result must be the value of the requeste password, or <c>null</c> if the password was unavailable.</param>
        /// <returns>Return true if the VHD container is successfully loaded ; otherwise, <c>false</c>.</returns>
        protected override bool Load(string containerFolder, out IEnumerable<string> catalogueLocations, Func<string, string> passwordRequest)
        {
            var result = false;
            catalogueLocations = null;
            var vhdFileName = VHDContainerDestination.VHDContainerFileName;
            var vhdPath = Path.Combine(containerFolder, vhdFileName);
            // When the VHD file is absent, nothing is mounted and the load reports false.
            if (File.Exists(vhdPath))
            {
                try
                {
                    var mountingTool = MountToolConfiguration.Instance;
                    _mountable = mountingTool.GetMountableForSingleVHD(vhdPath) as MountableDrive;
                    var mountingLetter = WmiWin32Volume.GetLastAvailableDriveLetter(); 
                    // Cleared first so a letter left from an earlier load is not reused; when no
                    // letter is free, the mount goes ahead with no letter assigned.
                    _mountable.MountedDriveLetter = null; 
                    if (!StringHelper.IsNullOrWhiteSpace(mountingLetter))
                    { 
                        // Only the first character of the returned letter string is used as the
                        // drive letter.
                        _mountable.MountedDriveLetter = new WelmeVio.IO.DriveLetter(mountingLetter[0]); 
                    } 
                    MountToolConfiguration.Instance.Mount(_mountable, true, false);
                    // The catalogue path is the mounted volume's exposed path with the
                    // parsing-disabling prefix in front, so later file access treats it literally.
                    var expectedCatalogueLocation = WelmeVio.Traverser.Path.ParsingDisablingPrefix + _mountable.ExposedPath;
                    List<string> locations = new List<string>();
                    locations.Add(expectedCatalogueLocation);
                    catalogueLocations = locations;
                    result = true;
                }
                catch (Exception exception)
                {
                    // Every exception in the inner-exception chain is logged separately, each with
                    // its own stack trace; the method then returns false with catalogueLocations
                    // still null.
                    for (Exception current = exception; current != null; current = current.InnerException)
                    {
                        EventLog.AlternateLog("RestoreConsole", current.Message + "\nStack trace:\n " + current.StackTrace);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unload the VHD container.
        /// </summary>
        protected override void Unload()
        {
            base.Unload();
            // Uses the mountable kept from the last Load, so Unload relies on a preceding Load
            // having set it.
            MountToolConfiguration.Instance.Unmount(_mountable, false);
        }
    }
}
