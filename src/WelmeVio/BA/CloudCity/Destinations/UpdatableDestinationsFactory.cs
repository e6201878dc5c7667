/*
 * Loads extra S3-compatible backup destinations from XML files on disk: one file shared by all
 * builds and one for this build only. The static constructor first updates those files and then
 * creates the single shared instance. Each file is loaded, parsed and turned into destinations
 * independently, and a failure in one file is logged and yields no destinations from that file.
 * The final list is the all-builds entries followed by the this-build entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Logging;

namespace WelmeVio.BA.CloudCity.Destinations
{
    public class UpdatableDestinationsFactory
    {
        private static UpdatableDestinationsFactory _instance;
        public static UpdatableDestinationsFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Runs once, on first use of the type, and refreshes the files before anything can read
        /// them. If UpdateAllDestinations throws, the type fails to initialize and every later
        /// access to Instance throws TypeInitializationException.
        /// </summary>
        static UpdatableDestinationsFactory()
        {
            UpdatableDestinationsHelper.UpdateAllDestinations();
            _instance = new UpdatableDestinationsFactory();
        }

        private UpdatableDestinationsFactory()
        {
            // no-op
        }

        /// <summary>
        /// The results are concatenated without removing duplicates. An element that appears in
        /// both files yields two destinations, with the all-builds one first.
        /// </summary>
        public IEnumerable<BackupDestination> AvailableDestinations(EngineCapabilities engineCapabilities)
        {
            var updatableDestinations = new List<BackupDestination>();
            updatableDestinations.AddRange(AvailableDestinationsForAllBuilds(engineCapabilities));
            updatableDestinations.AddRange(AvailableDestinationsForThisBuild(engineCapabilities));

            return updatableDestinations;
        }

        public IEnumerable<BackupDestination> AvailableDestinationsForAllBuilds(EngineCapabilities engineCapabilities)
        {
            return AvailableDestinationsFromFile(engineCapabilities, UpdatableDestinationsHelper.FilePathOfUpdatableDestinations_ForAllBuilds);
        }

        public IEnumerable<BackupDestination> AvailableDestinationsForThisBuild(EngineCapabilities engineCapabilities)
        {
            return AvailableDestinationsFromFile(engineCapabilities, UpdatableDestinationsHelper.FilePathOfUpdatableDestinations_ForThisBuildOnly);
        }

        /// <summary>
        /// When updatable destinations are disabled, the method returns an empty list without
        /// touching the file. BuildDestinationsFromXML returns its list only after it finishes, so
        /// an exception halfway through a file discards every destination from that file rather
        /// than keeping part of it.
        /// </summary>
        private IEnumerable<BackupDestination> AvailableDestinationsFromFile(EngineCapabilities engineCapabilities, string filePath)
        {
            var updatableDestinations = new List<BackupDestination>();

            if (UpdatableDestinationsHelper.UpdatableDestinationsEnabled)
            {
                try
                {
                    var cloudDestinationsXML = LoadUpdatableDestinations(filePath);
                    if (cloudDestinationsXML != null)
                    {
                        updatableDestinations.AddRange(BuildDestinationsFromXML(engineCapabilities, cloudDestinationsXML));
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogError(ex, string.Format("Error loading additional cloud destinations from '{0}'", filePath), ErrorLevel.Error);
                }
            }

            return updatableDestinations;
        }

        /// <summary>
        /// Returns null, not an empty document, when the file is missing. Malformed XML makes
        /// XDocument.Load throw, and the caller catches and logs that.
        /// </summary>
        private XDocument LoadUpdatableDestinations(string filePath)
        {
            XDocument cloudDestinationsXML = null;

            LoggingHelper.LogDebug(this, string.Format("Loading '{0}'", filePath));

            if (File.Exists(filePath))
            {
                cloudDestinationsXML = XDocument.Load(filePath);
            }
            else
            {
                LoggingHelper.LogDebug(this, string.Format("'{0}' not found.", filePath));
            }

            return cloudDestinationsXML;
        }

        private IEnumerable<BackupDestination> BuildDestinationsFromXML(EngineCapabilities engineCapabilities, XDocument cloudDestinationsXML)
        {
            var s3CompatibleDestinations = new List<BackupDestination>();
            if (cloudDestinationsXML != null)
            {
                // The relative XPath matches only direct children of the root element with the
                // S3-compatible tag. Elements nested deeper are ignored.
                var s3CompatibleElements = from el in cloudDestinationsXML.Root.XPathSelectElements(string.Format("./{0}", CustomizedS3CompatibleDestination.tagS3COMPATIBLE))
                                           select el;
                foreach (var s3CompatibleElement in s3CompatibleElements)
                {
                    BackupDestination newCustomizedBackupDest = CreateS3CompatibleDestination(engineCapabilities, s3CompatibleElement);
                    // Elements for which CreateFromXml returns null are skipped, so one unusable
                    // element does not drop its siblings.
                    if (newCustomizedBackupDest != null)
                    {
                        s3CompatibleDestinations.Add(newCustomizedBackupDest);
                    }
                }
            }

            return s3CompatibleDestinations;
        }

        private BackupDestination CreateS3CompatibleDestination(EngineCapabilities engineCapabilities, XElement s3CompatibleElement)
        {
            return CustomizedS3CompatibleDestination.CreateFromXml(engineCapabilities, s3CompatibleElement);
        }
    }
}
