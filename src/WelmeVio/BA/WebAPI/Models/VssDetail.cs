using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models
{
    /// <summary>
    /// Tree detail attached to a shadow-copy component node.
    /// </summary>
    public class VssDetail : TreeNodeDetail
    {
        /// <summary>
        /// Url paths leading to volumes which make up this VSS component
        /// </summary>
        public IEnumerable<string> Volumes { get; set; }

        /// <summary>
        /// True, if this component can be selected. Nothing underneath can be explicitly selected. Otherwise false.
        /// </summary>
        public bool IsSelectable { get; set; }

        /// <summary>
        /// True, if this component can have subdirecties/files selected. Otherwise false.
        /// </summary>
        public bool Expandable { get; set; }
        
        /// <summary>
        /// Name shown to users, kept separate from the node's Name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// True, if a subdirectory or files of this VSS component are marked as selected explicitly in a different job.
        /// Requires filerule support in Traverser.
        /// </summary>
        public bool ProtectedInAnotherJob { get; set; }

    }
}
