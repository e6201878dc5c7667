using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using SharpSevenZip;
using SharpSevenZip.Exceptions;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.FileFormats.Validators.Common;
using WelmeVio.Ransomware.Matchers;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.Rules;
using WelmeVio.Diagnostics;
using WelmeVio.Config;

namespace WelmeVio.Ransomware.FileFormats.Validators.Archives
{
    /// <summary>
    /// Performs structural validation of archive file (e.g. ZIP, RAR, 7Z) formats
    /// </summary>
    public abstract class ArchiveFileFormatValidator : IFileFormatValidator
    {
        /// <summary>
        /// Elapsed-time threshold above which a single archive validation is logged; read from the
        /// registry, defaulting to 5000 ms.
        /// </summary>
        private static readonly int CsgArchiveFileFormatValidatorLogThresholdMs =
            ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "CsgArchiveFileFormatValidatorLogThresholdMs", 5000);

        /// <summary>
        /// Shared by all validator instances, so the logged counter summary covers every archive
        /// validated in the process.
        /// </summary>
        private static readonly PerformanceTimeCounterSafe PerformanceCounter =
            new PerformanceTimeCounterSafe("ArchiveFileFormatValidator");

        private readonly IFileBytesMatcher fileBytesMatcher;
        private readonly ILoggingFacade loggingFacade;

        // SafeGuard uses a set of file extensions as a heuristic of which files to scan; the validators verify the
        // file contents to determine whether they are correctly formatted or could have been encrypted. Most validation
        // methods check for expected signature bytes in particular locations in the file. The ideal solution for
        // archive file formats would be to do the same, based on the documented file structure. Unfortunately, even
        // though it is documented, many archive file formats appear to flouting strict standards. To deal with this
        // variation in archive file structure, rather than performing manual validation, we have had to resort to
        // explicit parsing via the SharpSevenZip library, which implements the actual file format.
        static ArchiveFileFormatValidator()
        {
            // Point SharpSevenZip at the 7z.dll that ships beside the application
            SharpSevenZipBase.SetLibraryPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "7z.dll"));
        }

        /// <summary>
        /// Subclasses supply only the signature bytes; opening, checking and the signature fallback
        /// are shared here.
        /// </summary>
        protected ArchiveFileFormatValidator(IFileBytesMatcher fileBytesMatcher, ILoggingFacade loggingFacade)
        {
            this.fileBytesMatcher = fileBytesMatcher;
            this.loggingFacade = loggingFacade;
        }

        /// <summary>
        /// gets the file type signature expected within an archive file of the relevant archive type
        /// </summary>
        protected abstract byte[] ArchiveTypeFileSignature { get; }

        // LANGuard encrypted archives will contain private file signatures within the headers
        private static readonly byte[] EvleDexFileSignature = new byte[]
        {
            0x32, 0x45, 0xA6, 0xD5, 0x29, 0x0C, 0x9A
        };

        /// <summary>
        /// Performs a check on the specified file to check whether it appears to be an archive file of the overridden file format
        /// </summary>
        /// <param name="file">the file being checked</param>
        /// <param name="maxFileSizeBytes">specify a value to only validate the file format of files smaller than the 
        /// specified bytes size</param>
        /// <param name="cancellationToken">used by other threads to request cancellation</param>
        /// <returns>true if the file meets detection criteria; false if it does not</returns>
        public bool ValidateFileFormat(IFileInfoAdapter file, int? maxFileSizeBytes, CancellationToken cancellationToken)
        {
            // Checked once before the file is opened; a cancellation after this point is seen only
            // by the signature scan.
            cancellationToken.ThrowIfCancellationRequested();

            using (var fileStream = FileRuleHelper.GetStreamOrNull(file, loggingFacade))
            {
                // A file that cannot be opened is reported as meeting criteria, so an unreadable
                // file is never flagged as encrypted.
                if (fileStream == null)
                {
                    return true;
                }

                // Empty files and files over the size limit are passed without inspection. With a
                // limit of 1000, a 1001-byte file returns true.
                if (fileStream.Length == 0 || (maxFileSizeBytes.HasValue && fileStream.Length > maxFileSizeBytes.Value))
                {
                    return true;
                }

                // First methodology is to attempt to open the archive file with SharpSevenZip and analyses the archive file properties
                bool partiallyEncrypted;
                // A well-formed archive, or one whose entries are all encrypted, is accepted here
                // without the signature scan.
                if (ValidateArchive(file.FullName, fileStream, out partiallyEncrypted))
                {
                    return true;
                }

                // Set only when some but not all entries are encrypted. Such an archive fails at
                // once and is never marked unknown, which is why it is checked before the
                // signature scan.
                if (partiallyEncrypted)
                {
                    loggingFacade.Log($"The archive file is partially encrypted: '{file.FullName}'");
                    return false;
                }

                // Second methodology is to scan the archive file looking for expected file signatures within the header
                if (ValidateFileSignatures(fileStream, cancellationToken))
                {
                    // The archive could not be opened but still carries an expected signature, so
                    // it is passed yet flagged as unknown content for later analysis.
                    loggingFacade.Log($"The archive file is unknown: '{file.FullName}'");
                    file.SetUnknownContentState(true);
                    return true;
                }
            }

            // Reached only when the archive neither opened cleanly nor contained any expected
            // signature.
            return false;
        }

        /// <summary>
        /// Checks whether the passed file content has the relevant file signatures indicative of an unencrypted file of the overridden type
        /// </summary>
        /// <param name="fileStream">the file stream containing the content to scan</param>
        /// <param name="cancellationToken">used by other threads to request cancellation</param>
        /// <returns>true if the file matches file type signature(s); false if it does not</returns>
        public bool ValidateFileSignatures(System.IO.Stream fileStream, CancellationToken cancellationToken)
        {
            // Either signature counts as a match. The window length is the longer of the two, so
            // both fit whole; for ZIP that is max(2, 7) = 7 bytes.
            return this.fileBytesMatcher.ContainsBytes(
                fileStream,
                new[]
                {
                    ArchiveTypeFileSignature,
                    EvleDexFileSignature
                },
                Math.Max(ArchiveTypeFileSignature.Length, EvleDexFileSignature.Length),
                cancellationToken);
        }

        /// <summary>
        /// Attempts to determine whether the archive file is partially encrypted, applying different logic depending on the underlying archive type.
        /// </summary>
        /// <remarks>
        /// Because the methodology uses different logic for ALL-encrypted archives compared to partially encrypted archives, 
        /// it is necessary for the two sets of logic to overlap. e.g. if a ZIP file has ALL of its entries encrypted, it might 
        /// be considered a valid ALL-encrypted archive by this method OR it might be considered a partially-encrypted archive -
        /// we don't know which, just that it is not a valid unencrypted file. The important thing is that if we think 
        /// it is a partially-encrypted archive, we won't consider it an unknown file type, as the ArchiveFileFormatValidator 
        /// marks it as "unknown" for further analysis upon determining the file as an "unknown" type.
        /// </remarks>
        /// <param name="fileStream">a seekable stream</param>
        [ExcludeFromCodeCoverage]
        private bool ValidateArchive(string fileName, Stream fileStream, out bool partiallyEncrypted)
        {
            // Must be assigned before the try block so the out parameter is set on every path,
            // including the caught-exception return.
            partiallyEncrypted = false;

            var sw = Stopwatch.StartNew();
            try
            {
                // The stream is owned by the caller's using block and the extractor only reads it.
                using (var sevenZipExtractor = new SharpSevenZipExtractor(fileStream, true))
                {
                    var archiveFileData = sevenZipExtractor.ArchiveFileData;
                    // With no entry list, structure is judged solely by the library's integrity
                    // check.
                    if (archiveFileData != null && archiveFileData.Count > 0)
                    {
                        // The loop stops at the first unencrypted entry. allEncrypted ends true
                        // only if every entry is encrypted.
                        bool allEncrypted = false;
                        bool hasData = false;

                        foreach (var archiveFileInfo in archiveFileData)
                        {
                            if (!archiveFileInfo.Encrypted)
                            {
                                allEncrypted = false;
                                break;
                            }

                            allEncrypted = true;
                            hasData = true;
                        }

                        // hasData is false only when the first entry is unencrypted. That case
                        // falls through to Check() and never sets partiallyEncrypted.
                        if (hasData)
                        {
                            // Some entries encrypted but not all, so the archive is reported
                            // partially encrypted and the method returns false.
                            partiallyEncrypted = !allEncrypted;
                            return allEncrypted;
                        }
                    }

                    // Fully unencrypted archives, and those with no entries, are decided by the
                    // library's integrity check.
                    return sevenZipExtractor.Check();
                }
            }
            catch (Exception ex)
            {
                // Only these exception types count as a malformed archive. Any other exception
                // propagates to the caller.
                if (ex is EndOfStreamException || ex is ArgumentException || ex is SharpSevenZipException || ex is ApplicationException)
                {
                    loggingFacade.Log($"Unexpected exception when validating archive file '{fileName}' - {ex}");
                    return false;
                }

                // Deliberately unhandled exception types include OutOfMemoryException, AccessViolationException, StackOverflowException, BadImageFormatException
                throw;
            }
            finally
            {
                // Timing is recorded in finally so failed and thrown validations are also counted.
                sw.Stop();
                PerformanceCounter.Enqueue((ulong)sw.ElapsedMilliseconds);
                if (sw.ElapsedMilliseconds > CsgArchiveFileFormatValidatorLogThresholdMs)
                {
                    loggingFacade.Log(
                        string.Format(@"Elapsed: {0} ms for {1}. Counter - {2}", sw.ElapsedMilliseconds, fileName, PerformanceCounter.ToString()));
                }
            }
        }
    }

    /// <summary>
    /// Registered for the ZIP MIME type; all other behaviour comes from the base validator.
    /// </summary>
    [FileFormats.Validators.Attributes.FileFormatValidator(new[] { "application/x-zip-compressed" })]
    public class ZipFileFormatValidator : ArchiveFileFormatValidator
    {
        public ZipFileFormatValidator(IFileBytesMatcher fileBytesMatcher, ILoggingFacade loggingFacade)
            : base(fileBytesMatcher, loggingFacade)
        {
        }

        // A new array is built on every access, so callers cannot alter a shared signature.
        protected override byte[] ArchiveTypeFileSignature => new byte[]
        {
            0x50, 0x4B // PK in ASCII
        };
    }
}
