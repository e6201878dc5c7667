using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using WelmeVio.Traverser;
using WelmeVio.Logging;
using System.Security.Principal;
using System.Security.Cryptography;
using WelmeVio.Data;
using WelmeVio.Encryption;
using WelmeVio.Functional;
using VolumeLabel = System.String;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.FileCatalogue
{
    ///  <summary>
    ///Singleton factory of password prompters for catalogues encrypted using user passwords
    ///   </summary>
    public class PasswordPrompterFactory 
    {
        /// <summary>
        /// Lazy creation gives a single thread-safe instance, built on first use.
        /// </summary>
        private static readonly Lazy<PasswordPrompterFactory> instance = new Lazy<PasswordPrompterFactory>(() => new PasswordPrompterFactory());

        public static PasswordPrompterFactory Instance { get { return instance.Value; } }

        /// <summary>
        ///Create a password prompter for a given catalogue
        /// </summary>
        /// <param name="catalogueId">
        ///The catalogue id of a catalogue for which to create a password prompter
        /// </param>
        /// <returns>
        ///A password prompter associated with the given catalogue. If the catalogue is not found, or is not encrypted, returns a NullPasswordPrompter.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        ///The catalogue is encrypted but no password has been provided for it.
        /// </exception>
        public IPasswordPrompter<CatalogueID> CreateCataloguePasswordPrompter(string catalogueId)
        {
            // Get the backup summary for the given catalogue
            BackupManagement.BackupSummary summary = BackupManagement.BackupSummaryCache.TryGetCacheForDirectory(Path.FromString(WelmeVio.Preferences.BasicPreferences.GetInstance().DiscoveredCataloguesPath))?.GetBackupSummary(catalogueId);

            // If the summary is null, or the catalogue isn't encrypted
            if (summary == null || !summary.IsCatalogueEncrypted)
            {
                return new NullPasswordPrompter<CatalogueID>(); // Return a NULL password prompter
            }
            // Otherwise, the catalogue is encrypted so
            else
            {
                // If there isn't a password prompter in the summary, or if the current password is null
                if (summary.CataloguePasswordPrompter?.CurrentPassword(summary.CatalogueId) == null)
                {
                    // Throw an invalid operation exception
                    throw new InvalidOperationException(String.Format("No encryption password has been provided for catalogue '{0}'", catalogueId));
                }

                return summary.CataloguePasswordPrompter;
            }
        }
    }


    // A dictionary of <<fullpath, catalogueserial>>
    //  Assumption: catalogue serials in a single catalogue are always unique
    public class PathCatalogueSerialTable: Dictionary<string, ushort>, IDisposable
    {
        FileCatalogue catalogue;

        public PathCatalogueSerialTable()
        {
        }

        /// <summary>
        /// Opens its own FileCatalogue on the same logical path, which Dispose releases.
        /// </summary>
        public PathCatalogueSerialTable(FileCatalogue fc, IPasswordPrompter<CatalogueID> passwordPrompter): this()
        {
            // Assign the catalogue
            this.catalogue = new FileCatalogue(fc.CatalogueFullPath.LogicalPath,false);

            // Generate based on the catalogue
            this.GenerateFromFileCatalogue(catalogue, passwordPrompter);
        }

        /// <summary>
        /// Returns true when no duplicate paths were found, and also when the catalogue has no
        /// serial table. In that case the table stays empty.
        /// </summary>
        public bool GenerateFromFileCatalogue(FileCatalogue fc, IPasswordPrompter<CatalogueID> passwordPrompter)
        {
            int PRINT_COUNT = 50;

            int numDuplicates = 0;

            // Closes the catalogue afterwards only if this method opened it, so a caller's open
            // catalogue stays open.
            bool weOpenedCatalogue = !fc.IsOpen;
            if (weOpenedCatalogue) // if catalogue is to be opened by us...
            {
                fc.Open(passwordPrompter);
            }

            if (!fc.HasCatalogueSerialTable)
            {
                // This early return skips the finally below, so a catalogue opened here is left
                // open.
                return true;
            }

            // Serials are fetched by enumeration index, so the index must advance in step with
            // GetAllFilePaths. Reset rewinds the catalogue first.
            ulong index = 0;

            fc.Reset();

            try
            {
                foreach (string fileFullPath in fc.GetAllFilePaths())
                {
                    ushort catalogueSerial = fc.FetchCatalogueSerialForFile(index++); // Fetch this file's catalogue serial in the file catalogue (cheap)

                    if (this.ContainsKey(fileFullPath))
                    {
                        // Caps logging at 50 duplicate lines, but every duplicate is still
                        // counted.
                        if (numDuplicates < PRINT_COUNT)
                        {
                            WelmeVio.Logging.EventLog.AlternateLog("PathCatalogueSerialTable", String.Format("Duplicate file {0}:{1} in {2}", fileFullPath, catalogueSerial, fc.BACFilePath));
                        }
                        ++numDuplicates;
                    }
                    else
                    {

                        this.Add(fileFullPath, catalogueSerial);
                    }
                }
            }
            finally
            {
                if(weOpenedCatalogue)
                {
                    fc.Close();
                }
            }
            return numDuplicates == 0;
        }

        public void Dispose()
        {
            if(catalogue != null)
            {
                catalogue.Dispose();
            }
        }
    }
}
