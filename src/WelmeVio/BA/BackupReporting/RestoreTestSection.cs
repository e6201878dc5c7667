/*
 * Gathers restore-simulation, Exchange consistency-check and Hyper-V guest and VHD results for one
 * backup report section, and renders them as plain text (ToPlainText) or as XML elements
 * (WriteSectionElements). Callers set the mode flags and feed results through the Add methods, and
 * both renderers read the [Setting] counters and lists that those methods fill. In full restore
 * simulation, successful names are only counted and failed names are listed up to a cap.
 * WriteSectionElements then appends one-time summary rows to the lists themselves. Set the mode
 * flag before adding files, because each Add call checks it as it runs.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupReporting
{
    // Note: Also used by the Hyper-V Guest cataloguing
    [Serializable]
    [ClassSetting((ClassSectionType)6)]
    [SettingContext("Backup verification results. Section in backup report.", "restoreoptions.jpg")]
    public class RestoreTestSection : GenericListSection, IKnowsAllBackupsSizeOnMedium
    {
        /// <summary>
        /// Not a [Setting]. It makes the summary-row block in WriteSectionElements run at most once
        /// per instance, so writing the section twice does not append a second "(N files)" or
        /// "(truncated...)" row.
        /// </summary>
        private bool alreadyCheckedTruncatedFileList = false;

        /// <summary>
        /// Gates the HasExchangeSection and NumberOfFilesSelected getters: while false they report
        /// false and 0 whatever is stored. The renderers read the backing fields directly and are
        /// not affected.
        /// </summary>
        private bool isVerificationReportingEnabled = true;

        [LocalizedSetting]
        private static string lsSectionHeader;

        [LocalizedSetting]
        private static string lsName;

        [LocalizedSetting]
        private static string lsNameWithGuestsCataloguing;

        [LocalizedSetting]
        private static string lsNoSelections;

        /// <summary>
        /// The {0} is filled with numberOfFilesPassed in WriteSectionElements, so 120 passed files
        /// give the single row "(120 files)".
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerification.Numbers.One)]
        private static string lsnumberOfFiles;

        [LocalizedSetting]
        private static string lsTruncated;

        [LocalizedSetting]
        private static string lsNotApplicable;

        [LocalizedSetting]
        private static string lsNone;

        [LocalizedSetting]
        private static string lsOpenFilesTableHeading;

        [LocalizedSetting]
        private static string lsOpenFilesTableRow1;

        [LocalizedSetting]
        private static string lsOpenFilesTableRow2;

        [LocalizedSetting]
        private static string lsNumberOfSuccessfulFiles;

        [LocalizedSetting]
        private static string lsNumberOfUnsuccessfulFiles;

        [LocalizedSetting]
        private static string lsTestedSize;

        [LocalizedSetting]
        public static string lsExchangeConsistencyCheck;

        [LocalizedSetting]
        private static string lsCorruptedExchangeFiles;

        [LocalizedSetting]
        private static string lsNumberOfFilesSelectedForRestoreSimulation;

        [LocalizedSetting]
        private static string lsHyperVCheck;

        [LocalizedSetting]
        private static string lsHyperVCheckWithCataloguing;

        [LocalizedSetting]
        private static string lsNumberOfSuccessfulGuest;

        [LocalizedSetting]
        private static string lsNumberOfUnsuccessfulGuest;

        [LocalizedSetting]
        private static string lsValidatedGuests;

        [LocalizedSetting]
        private static string lsValidatedAndCataloguedGuests;

        [LocalizedSetting]
        private static string lsFailedVHDs;

        /// <summary>
        /// Applies only in full restore simulation, where it limits how many failed file names are
        /// kept. The failure counters and byte totals keep growing past it.
        /// </summary>
        private readonly int MaxNumberOfFailedFilesToShowInFullRestoreSimulation = 30;

        [Setting]
        private uint numberOfFilesSelected;

        [Setting]
        private uint numberOfFilesPassed;

        [Setting]
        private uint numberOfFilesFailed;

        /// <summary>
        /// Sum of the sizes of every passed and failed file, including failures beyond the listing
        /// cap. It is also reported as AllBackupsSizeOnMedium.
        /// </summary>
        [Setting]
        private ulong bytesProcessed;

        /// <summary>
        /// Sizes of successful files only, so bytesPassed never exceeds bytesProcessed unless the
        /// additions overflow.
        /// </summary>
        [Setting]
        private ulong bytesPassed;

        /// <summary>
        /// Parallel to the base unsuccessfulList. Entry i is the message for failed name i, and an
        /// empty string stands in when no message was given so that indexes stay aligned.
        /// </summary>
        [Setting]
        private ArrayList unsuccessfulMessages;

        [Setting]
        private bool hasExchangeSection;

        [Setting]
        private bool hasHyperVSection;

        [Setting]
        private uint numberOfSuccessfulExchangeFiles;

        [Setting]
        private uint numberOfUnsuccessfulExchangeFiles;

        /// <summary>
        /// Each entry is a path and its failure message combined in one string. Its count is copied
        /// into numberOfUnsuccessfulExchangeFiles on every add.
        /// </summary>
        [Setting]
        private ArrayList unsuccessfulExchangeFiles;

        /// <summary>
        /// Can be set through NumberOfSuccessfulHyperVGuest, but each AddSuccessfulHyperVGuest call
        /// overwrites it with the list length.
        /// </summary>
        [Setting]
        private uint numberOfSuccessfulHyperVGuest;

        [Setting]
        private uint numberOfUnsuccessfulHyperVGuest;

        [Setting]
        private uint numberOfSuccessfulVHD;

        /// <summary>
        /// Can be set through NumberOfUnsuccessfulVHD, but each AddUnsuccessfulVHD call overwrites
        /// it with the length of unsuccessfulVHDs.
        /// </summary>
        [Setting]
        private uint numberOfUnsuccessfulVHD;

        [Setting]
        private ArrayList unsuccessfulVHDs;

        /// <summary>
        /// Free-text lines with no counter. They are printed after the failed VHDs in text, and in
        /// XML as failedvhditem elements marked successful.
        /// </summary>
        [Setting]
        private ArrayList infoItems;

        [Setting]
        private ArrayList successfulHyperVGuests;

        [Setting]
        private bool isFullRestoreSimulationEnabled;

        [Setting]
        private bool hyperVGuestsCataloguing;

        /// <summary>
        /// Creates every list empty so the Add methods and both renderers can iterate without null
        /// checks. It also starts the section status at Success.
        /// </summary>
        public RestoreTestSection()
            : base()
        {
            this.unsuccessfulMessages = new ArrayList();
            this.unsuccessfulExchangeFiles = new ArrayList();
            this.unsuccessfulVHDs = new ArrayList();
            this.infoItems = new ArrayList();
            this.successfulHyperVGuests = new ArrayList();
            this.status = BackupReportStatus.Success;
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        public RestoreTestSection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The English literals are assigned before LocalizedSettings.Load is given this type.
        /// Values that Load assigns to the [LocalizedSetting] fields therefore land on top of these
        /// defaults rather than being replaced by them.
        /// </summary>
        static RestoreTestSection()
        {
            RestoreTestSection.lsSectionHeader = "Hyper-V Cataloguing Report";
            RestoreTestSection.lsName = "Hyper-V Cataloguing";
            RestoreTestSection.lsNameWithGuestsCataloguing = "Hyper-V Guests Cataloguing";
            RestoreTestSection.lsNoSelections = "No file selected for restore simulation.";
            RestoreTestSection.lsnumberOfFiles = "({0} files)";
            RestoreTestSection.lsTruncated = "(truncated...)";
            RestoreTestSection.lsNotApplicable = "(not applicable)";
            RestoreTestSection.lsNone = "(none)";
            RestoreTestSection.lsOpenFilesTableHeading = "Restore simulation";
            RestoreTestSection.lsOpenFilesTableRow1 = "Successfully tested files:";
            RestoreTestSection.lsOpenFilesTableRow2 = "Unsuccessfully tested files:";
            RestoreTestSection.lsNumberOfSuccessfulFiles = "Number of successfully tested files:";
            RestoreTestSection.lsNumberOfUnsuccessfulFiles = "Number of unsuccessfully tested files:";
            RestoreTestSection.lsTestedSize = "Tested size:";
            RestoreTestSection.lsExchangeConsistencyCheck = "Consistency check of the backed up Exchange Server databases";
            RestoreTestSection.lsCorruptedExchangeFiles = "Corrupted or damaged database files";
            RestoreTestSection.lsNumberOfFilesSelectedForRestoreSimulation = "Number of files selected:";
            RestoreTestSection.lsHyperVCheck = "Hyper-V guest validation";
            RestoreTestSection.lsHyperVCheckWithCataloguing = "Hyper-V guest cataloguing";
            RestoreTestSection.lsNumberOfSuccessfulGuest = "Number of validated guests";
            RestoreTestSection.lsNumberOfUnsuccessfulGuest = "Number of failed guests";
            RestoreTestSection.lsValidatedGuests = "Validated guests:";
            RestoreTestSection.lsValidatedAndCataloguedGuests = "Validated and catalogued guests:";
            RestoreTestSection.lsFailedVHDs = "Corrupted or unsupported VHDs:";
            LocalizedSettings.Load(typeof(RestoreTestSection));
        }

        #region Methods

        /// <summary>
        /// Adds the file with the specified name to the list of files that could not be restored.
        /// </summary>
        /// <remarks>
        /// Also increase the bytesProcessed and numberOfFilesFailed with the specified size and 1 respectively.
        /// </remarks>
        /// <param name="fileName"></param>
        /// <param name="size">Size of the file</param>
        public void AddUnsuccessful(string fileName, ulong size, string message)
        {
            // A null, empty or whitespace name is ignored entirely: it is not counted, its size is
            // not added, and no message is stored.
            if (!String.IsNullOrWhiteSpace(fileName))
            {
                // Outside full simulation every failure is listed. In full simulation only the
                // first 30 are listed, so 45 failures keep 30 names while numberOfFilesFailed
                // reaches 45.
                if (!isFullRestoreSimulationEnabled || unsuccessfulList.Count < MaxNumberOfFailedFilesToShowInFullRestoreSimulation)
                {
                    AddUnsuccessful(fileName);
                    // Exactly one message entry is added per listed name, keeping
                    // unsuccessfulMessages index-aligned with unsuccessfulList for both renderers.
                    if (String.IsNullOrWhiteSpace(message))
                        unsuccessfulMessages.Add(String.Empty);
                    else
                        unsuccessfulMessages.Add(message);
                }
                // Counted whether or not the name was listed. WriteSectionElements compares this
                // count with the listed names to decide on the truncation row.
                bytesProcessed += size;
                numberOfFilesFailed++;
            }
        }

        /// <summary>
        /// Adds the specified file to the list of files that have been successfully restored.
        /// </summary>
        /// <remarks>
        /// Also increase the bytesProcessed, bytesPassed and numberOfFilesPassed with the specified size and 1 respectively.
        /// </remarks>
        /// <param name="filename"></param>
        /// <param name="size">Size of the file</param>
        public void AddSuccessful(string filename, ulong size)
        {
            // Blank names are skipped without being counted or sized.
            if (!String.IsNullOrWhiteSpace(filename))
            {
                // In full simulation no successful names are listed at all. WriteSectionElements
                // later stands in a single "(N files)" row built from numberOfFilesPassed.
                if (!isFullRestoreSimulationEnabled)
                {
                    AddSuccessful(filename);
                }
                bytesPassed += size;
                bytesProcessed += size;
                numberOfFilesPassed++;
            }
        }

        /// <summary>
        /// Adds the Exchange file to the list with the specifed string containing the filename and the message.
        /// As an example: @"E:\Error Monitoring\Hyper-V Full Backups-NE8Wtg_WGU\ExchangeBackup-v3/CorruptedEDB/wdsasda"
        /// </summary>
        /// <param name="filenameWithMessage">A filename/directory with a message that describes what is wrong with it</param>
        public void AddUnsuccessfulExchangeFile(string filenameWithMessage)
        {
            // Blank input is dropped before it can raise the failure count.
            if (String.IsNullOrWhiteSpace(filenameWithMessage))
            {
                return;
            }

            unsuccessfulExchangeFiles.Add(filenameWithMessage);
            // Derived from the list rather than incremented, so the count always equals the number
            // of stored entries.
            numberOfUnsuccessfulExchangeFiles = (uint)unsuccessfulExchangeFiles.Count;
        }

        /// <summary>
        /// Adds the VHD file to the list with the specifed string containing the filename and the message.
        /// As an example: @"E:\Error Monitoring\Hyper-V Full Backups-NE8Wtg_WGU\e96da15b-a832-4002-9b29-a570b4e18284.avhdx/Unable to detach VHD!"
        /// </summary>
        /// <param name="filenameWithMessage">A VHD/with a message that describes what is wrong with it</param>
        public void AddUnsuccessfulVHD(string filenameWithMessage)
        {
            if (String.IsNullOrWhiteSpace(filenameWithMessage))
            {
                return;
            }

            unsuccessfulVHDs.Add(filenameWithMessage);
            // Replaces any value given earlier through the NumberOfUnsuccessfulVHD setter with the
            // list length.
            numberOfUnsuccessfulVHD = (uint)unsuccessfulVHDs.Count;
        }

        /// <summary>
        /// Adds a error message which will be attached (as a bullet point) at the end of the Hyper-V section (underneath all the VHD and guest failures)
        /// </summary>
        /// <param name="infoMessage"></param>
        public void AddInfoItem(string infoMessage)
        {
            if (String.IsNullOrWhiteSpace(infoMessage))
            {
                return;
            }

            // Kept in call order. Duplicates are kept.
            infoItems.Add(infoMessage);
        }

        /// <summary>
        /// The successfulHyperVGuests items are unformatted guest names
        /// </summary>
        public void AddSuccessfulHyperVGuest(string guest)
        {
            if (String.IsNullOrWhiteSpace(guest))
            {
                return;
            }

            successfulHyperVGuests.Add(guest);
            // Replaces any value given earlier through the NumberOfSuccessfulHyperVGuest setter
            // with the list length.
            numberOfSuccessfulHyperVGuest = (uint)successfulHyperVGuests.Count;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns all the unsuccessful messages as a string - ready for putting into the Web UI.
        /// </summary>
        public string UnsuccessfulMessagesHTML
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                // Distinct compares the boxed strings by value and keeps first-occurrence order.
                // ["Access denied", "", "Access denied"] becomes "Access denied<br>\n<br>\n", and
                // the blank message still yields its own line.
                var uniqueMessages = unsuccessfulMessages.ToArray().Distinct();

                foreach (var message in uniqueMessages)
                {
                    sb.AppendFormat("{0}<br>\n", message);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Sets the number of successfully checked Exchange files.
        /// </summary>
        public uint NumberOfSuccessfulExchangeFiles
        {
            set
            {
                numberOfSuccessfulExchangeFiles = value;
            }
        }

        public bool HasExchangeSection
        {
            get
            {
                // Reports false whenever verification reporting is off, even if the stored flag is
                // true.
                return hasExchangeSection && isVerificationReportingEnabled;
            }
            set
            {
                hasExchangeSection = value;
            }
        }

        public bool HasHyperVSection
        {
            get
            {
                return hasHyperVSection;
            }
            set
            {
                hasHyperVSection = value;
            }
        }

        /// <summary>
        /// Number of files which were selected for restore simulation.
        /// </summary>
        public uint NumberOfFilesSelected
        {
            get
            {
                // Returns 0 while verification reporting is off. ToPlainText and
                // WriteSectionElements read the field and ignore this gate.
                if (!isVerificationReportingEnabled)
                    return 0;

                return numberOfFilesSelected;
            }
            set
            {
                numberOfFilesSelected = value;
            }
        }

        /// <summary>
        /// Number of Hyper-V guests that have been successfully validated.
        /// </summary>
        public uint NumberOfSuccessfulHyperVGuest
        {
            set
            {
                numberOfSuccessfulHyperVGuest = value;
            }
        }

        /// <summary>
        /// Number of Hyper-V guests that could not be restored.
        /// </summary>
        public uint NumberOfUnsuccessfulHyperVGuest
        {
            set
            {
                numberOfUnsuccessfulHyperVGuest = value;
            }
        }

        /// <summary>
        /// Number of Hyper-V VHD/VHDX files that have been successfully restored.
        /// </summary>
        public uint NumberOfSuccessfulVHD
        {
            set
            {
                numberOfSuccessfulVHD = value;
            }
        }

        /// <summary>
        /// Number of Hyper-V VHD/VHDX files that could not be restored.
        /// </summary>
        public uint NumberOfUnsuccessfulVHD
        {
            set
            {
                numberOfUnsuccessfulVHD = value;
            }
        }

        /// <summary>
        /// Full restore simulation ? If false, received success-/failed messages will NOT be added to the successful and failed lists.
        /// </summary>
        public bool IsFullRestoreSimulationEnabled
        {
            // Read by each AddSuccessful and AddUnsuccessful call as it happens. Switching it
            // midway leaves the names already added in place.
            set
            {
                isFullRestoreSimulationEnabled = value;
            }
        }

        /// <summary>
        /// Set this to true when ShortName is to contain "guest cataloguing" rather than simply "cataloguing".
        /// </summary>
        public bool HyperVGuestsCataloguing
        {
            set
            {
                hyperVGuestsCataloguing = value;
            }
        }

        /// <inheritdoc/>
        public override string ShortName
        {
            get
            {
                // Chooses between the two localized names according to the flag set through
                // HyperVGuestsCataloguing.
                if (!hyperVGuestsCataloguing)
                {
                    return lsName;
                }

                return lsNameWithGuestsCataloguing;
            }
        }

        #endregion

        #region Public override methods

        /// <summary>
        /// Formats and returns the contents of this section as plain text.
        /// </summary>
        /// <returns></returns>
        public override string ToPlainText()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(TextMajorHeader(lsSectionHeader, this.Status));

            // Prints the stored selection count even in full simulation, where the XML writes
            // "(not applicable)" instead.
            sb.AppendFormat("{0} : {1}\n\n", lsNumberOfFilesSelectedForRestoreSimulation, numberOfFilesSelected.ToString());
            sb.AppendFormat("{0} : {1}\n\n", lsNumberOfSuccessfulFiles, numberOfFilesPassed.ToString());
            sb.AppendFormat("{0} : {1}\n\n", lsNumberOfUnsuccessfulFiles, numberOfFilesFailed.ToString());

            // When both base lists are empty, only the no-selection line is written. In full
            // simulation with no failures, this happens even though files were counted, because
            // successful names are never listed.
            if (SuccessfulList.Count == 0 && UnsuccessfulList.Count == 0)
                sb.Append(lsNoSelections);
            else
            {
                if (SuccessfulList.Count > 0)
                {
                    sb.Append(TextMinorHeader(lsOpenFilesTableRow1));

                    foreach (string ok in SuccessfulList)
                        sb.AppendFormat("     {0}\n", ok);
                }

                if (UnsuccessfulList.Count > 0)
                {
                    sb.Append(TextMinorHeader(lsOpenFilesTableRow2));

                    // Each failure is printed with the message at the same index in
                    // unsuccessfulMessages, so the two lists must have matching lengths.
                    for (int i = 0; i < unsuccessfulList.Count; i++)
                        sb.AppendFormat("     {0}\n       - {1}\n", unsuccessfulList[i], unsuccessfulMessages[i]);
                }

            }

            sb.Append(TextSmallBreak());

            // Exchange section
            if (hasExchangeSection)
            {
                // The Exchange status depends only on the failed-file list: any entry turns the
                // header into MajorWarnings.
                bool NoFailures = (unsuccessfulExchangeFiles.Count == 0);

                sb.Append(TextMajorHeader(lsExchangeConsistencyCheck,
                    (NoFailures ? BackupReportStatus.Success : BackupReportStatus.MajorWarnings)));

                if (!NoFailures)
                {
                    sb.AppendLine(lsCorruptedExchangeFiles);

                    foreach (string file in unsuccessfulExchangeFiles)
                        sb.AppendFormat("     {0}\n", file);
                }
            }

            // Hyper-V section
            if (hasHyperVSection)
            {
                // Judged by the counters, which may come from setters, not by list contents. With
                // NumberOfUnsuccessfulHyperVGuest set to 2 and no VHD failures, the header shows
                // MajorWarnings although no failure line follows.
                bool NoFailures = (numberOfUnsuccessfulVHD == 0 && numberOfUnsuccessfulHyperVGuest == 0);

                sb.Append(TextMajorHeader((hyperVGuestsCataloguing ? lsHyperVCheckWithCataloguing : lsHyperVCheck),
                    (NoFailures ? BackupReportStatus.Success : BackupReportStatus.MajorWarnings)));

                // The heading depends on the cataloguing flag, and the guest names are printed
                // exactly as they were added.
                if (successfulHyperVGuests.Count > 0)
                {
                    sb.AppendLine(hyperVGuestsCataloguing ? lsValidatedAndCataloguedGuests : lsValidatedGuests);

                    foreach (string vhd in successfulHyperVGuests)
                        sb.AppendFormat("     {0}\n", vhd);
                }

                if (unsuccessfulVHDs.Count > 0)
                {
                    sb.AppendLine(lsFailedVHDs);

                    foreach (string vhd in unsuccessfulVHDs)
                        sb.AppendFormat("     {0}\n", vhd);
                }

                // Info lines get no heading of their own, so they appear directly under the failed
                // VHD block.
                if (infoItems.Count > 0)
                {
                    foreach (string infoMessage in infoItems)
                        sb.AppendFormat("     {0}\n", infoMessage);
                }
            }

            return sb.ToString();
        }

        #endregion

        #region Protected override methods

        /// <summary>
        /// Writes the scalar properties first, then one element per list entry. Successful names,
        /// failed names, Exchange failures, VHD failures, info items and validated guests each
        /// appear in that order.
        /// </summary>
        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            WritePropertyElement(writer, "isFullRestoreSimulationEnabled", isFullRestoreSimulationEnabled.ToString());
            // In full simulation the selection count is replaced by the localized "(not
            // applicable)" text.
            WritePropertyElement(writer, "numberOfFilesSelected", (isFullRestoreSimulationEnabled ? lsNotApplicable : numberOfFilesSelected.ToString()));
            WritePropertyElement(writer, "numberOfSuccessfulFiles", numberOfFilesPassed.ToString());
            WritePropertyElement(writer, "numberOfUnsuccessfulFiles", numberOfFilesFailed.ToString());
            WritePropertyElement(writer, "totalBytesPassed", bytesPassed.ToString());
            WritePropertyElement(writer, "totalBytesProcessed", bytesProcessed.ToString());
            // Raw byte totals are written unformatted alongside one human-readable rendering of
            // bytesProcessed.
            WritePropertyElement(writer, "totalBytesProcessedFormatted", SimpleByteSizeFormatter.FormatSize(bytesProcessed));
            WritePropertyElement(writer, "hasExchangeSection", hasExchangeSection.ToString());
            WritePropertyElement(writer, "hasHyperVSection", hasHyperVSection.ToString());
            WritePropertyElement(writer, "numberOfSuccessfulExchangeFiles", numberOfSuccessfulExchangeFiles.ToString());
            WritePropertyElement(writer, "numberOfUnsuccessfulExchangeFiles", numberOfUnsuccessfulExchangeFiles.ToString());
            WritePropertyElement(writer, "numberOfUnsuccessfulExchangeFiles", numberOfUnsuccessfulExchangeFiles.ToString());

            WritePropertyElement(writer, "numberOfSuccessfulHyperVGuest", numberOfSuccessfulHyperVGuest.ToString());
            WritePropertyElement(writer, "numberOfUnsuccessfulHyperVGuest", numberOfUnsuccessfulHyperVGuest.ToString());

            WritePropertyElement(writer, "numberOfSuccessfulVHD", numberOfSuccessfulVHD.ToString());
            WritePropertyElement(writer, "numberOfUnsuccessfulVHD", numberOfUnsuccessfulVHD.ToString());
            WritePropertyElement(writer, "numberOfSuccessfulHyperVGuest", numberOfSuccessfulHyperVGuest.ToString());
            WritePropertyElement(writer, "hyperVGuestsCataloguing", hyperVGuestsCataloguing.ToString());

            // Runs only in full simulation, and once per instance. It changes the lists
            // themselves, so a later ToPlainText also shows the added rows.
            if ((false == alreadyCheckedTruncatedFileList) && isFullRestoreSimulationEnabled)
            {
                alreadyCheckedTruncatedFileList = true;

                //
                // 'Truncate' the list by adding a single-row of translatable, "X many files..." text
                //
                if (numberOfFilesPassed > 0)
                {
                    // Because full simulation lists no successful names, this row is the only
                    // successful entry. For example, 120 passes give "(120 files)".
                    successfulList.Add(String.Format(lsnumberOfFiles, numberOfFilesPassed));
                }

                // True only when some failures went unlisted. With 45 failures and 30 names,
                // "(truncated...)" is appended with an empty message so the lists stay aligned.
                if (numberOfFilesFailed > unsuccessfulList.Count)
                {
                    unsuccessfulList.Add(lsTruncated);
                    unsuccessfulMessages.Add(String.Empty);
                }
            }

            // Each entry becomes <listitem successful="true">name</listitem>. XmlConvert writes
            // the lowercase "true".
            foreach (string okName in SuccessfulList)
            {
                writer.WriteStartElement("listitem");
                writer.WriteAttributeString("successful", XmlConvert.ToString(true));
                writer.WriteValue(okName);
                writer.WriteEndElement();
            }

            for (int i = 0; i < unsuccessfulList.Count; i++)
            {
                writer.WriteStartElement("listitem");
                writer.WriteAttributeString("successful", XmlConvert.ToString(false));
                // The cast and the index both assume an aligned string at position i. A shorter
                // message list throws ArgumentOutOfRangeException.
                writer.WriteAttributeString("message", (string)unsuccessfulMessages[i]);
                writer.WriteValue((string)unsuccessfulList[i]);
                writer.WriteEndElement();
            }

            foreach (string failedFile in unsuccessfulExchangeFiles)
            {
                writer.WriteStartElement("failedexchangelistitem");
                writer.WriteAttributeString("successful", XmlConvert.ToString(false));
                writer.WriteValue(failedFile);
                writer.WriteEndElement();
            }

            foreach (string failedVHD in unsuccessfulVHDs)
            {
                writer.WriteStartElement("failedvhditem");
                writer.WriteAttributeString("successful", XmlConvert.ToString(false));
                writer.WriteValue(failedVHD);
                writer.WriteEndElement();
            }

            // Info items reuse the failedvhditem element, marked successful="true" to tell them
            // apart from real VHD failures.
            foreach (string infoVHD in infoItems)
            {
                writer.WriteStartElement("failedvhditem");
                writer.WriteAttributeString("successful", XmlConvert.ToString(true));
                writer.WriteValue(infoVHD);
                writer.WriteEndElement();
            }

            foreach (string guestName in successfulHyperVGuests)
            {
                // Guest names are written exactly as added, one element each, always marked
                // successful.
                writer.WriteStartElement("successfulguest");
                writer.WriteAttributeString("successful", XmlConvert.ToString(true));
                writer.WriteValue(guestName);
                writer.WriteEndElement();
            }
        }

        #endregion


        #region IKnowsAllBackupsSizeOnMedium

        public long AllBackupsSizeOnMedium
        {
            // Exposes the total of passed and failed file sizes as a signed value.
            get { return (long)this.bytesProcessed; }
        }

        #endregion
    }
}
