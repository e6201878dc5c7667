using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models
{
    /// <summary>
    /// Tree detail attached to a volume node. All sizes are in bytes.
    /// </summary>
    public class VolumeDetails : TreeNodeDetail
    {
        public string Name { get; set; }
        public bool BareMetal { get; set; }

        /// <summary>
        /// Url paths of the shadow-copy components that sit on this volume.
        /// </summary>
        public IEnumerable<string> VssComponentUrls { get; set; }

        /// <summary>
        /// Raw volume size in bytes
        /// </summary>
        public UInt64 Capacity { get; set; }

        /// <summary>
        /// Space used on the volume in bytes. 
        /// </summary>
        public UInt64 Used { get; set; }

        /// <summary>
        /// Space required by the selected set of files and folders within this volume.
        /// This is the total size of the selected items after compression, but before encrption.
        /// </summary>
        public UInt64 RequiredBackupSpace { get; set; }

        /// <summary>
        /// True, if a subdirectory or files of the volume are marked as selected explicitly in a different job.
        /// Requires filerule support in Traverser.
        /// </summary>
        public bool ProtectedInAnotherJob { get; set; }
    }
}
