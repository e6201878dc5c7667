using System.Xml.Serialization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.FileCatalogue;
using WelmeVio.Logging;
using WelmeVio.Settings;
using System.ComponentModel.DataAnnotations;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Subclasses can add the extra data their own factory methods need.
    /// </summary>
    public class BackupDestinationConstructionContext
    {
        // Required properties to check for in consuming code
        public BackupEngineType BackupEngineType { get; set; }

        // Additional optional properties to support derived class with any addtional 
        // properties they require for object construction
        public string MappingSourceUUId { get; set; }

        public override string ToString()
        {
            return string.Format(
                "BackupEngineType: {0}",
                this.BackupEngineType);
        }
    }

    public class BackupDestinationJobContext
    {
        public string JobId { get; set; }

        public override string ToString()
        {
            return string.Format(
                "JobId: {0}",
                this.JobId);
        }
    }
}
