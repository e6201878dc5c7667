/*
 * Checks whether an Open XML document still has a readable structure and serves as the shared base
 * for the spreadsheet, presentation and word-processing validators. ValidateFileFormat runs a
 * fixed sequence: a sibling lock-file check, size limits, a search for known encryption and DRM
 * signatures, a zip signature check, then an attempt to open the package with the factory each
 * subclass supplies. When parsing reports failure, the file goes to a shared zip validator for its
 * full check. Locked, unreadable, empty and oversized files are accepted rather than rejected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WelmeVio.Config;
using WelmeVio.Diagnostics;
using WelmeVio.DependencyInjection;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.FileFormats.Validators.Archives;
using WelmeVio.Ransomware.FileFormats.Validators.Common;
using WelmeVio.Ransomware.Matchers;
using WelmeVio.Ransomware.Rules;
using WelmeVio.Zip;
using DocumentFormat.OpenXml.Packaging;
using Ninject;

namespace WelmeVio.Ransomware.FileFormats.Validators.Documents
{
    public abstract class DocumentFileFormatValidator : IFileFormatValidator
    {
        /// <summary>
        /// Byte patterns searched for at the head of the file; a match accepts the file without
        /// parsing it.
        /// </summary>
        private static readonly byte[] UserEncryptedFileSignature = { 0x3C, 0x65, 0x6E, 0x63, 0x72, 0x79, 0x70, 0x74, 0x69, 0x6F, 0x6E, 0x20, 0x78, 0x6D, 0x6C, 0x6E, 0x73 };
        private static readonly byte[] DrmFileSignature = { 0x4E, 0x41, 0x53, 0x43, 0x41, 0x20, 0x44, 0x52, 0x4D };

        /// <summary>
        /// Only this many bytes from the start of the stream are searched for the signatures.
        /// </summary>
        private const int MaximumBytesToRead = 5000;

        /// <summary>
        /// Exceptions whose HResult appears in this list are logged and treated as a valid
        /// document.
        /// </summary>
        private static readonly List<int> IgnoredHResults;
        /// <summary>
        /// Read once per process from the registry, with a default of 5000 ms; document checks
        /// slower than this are logged with their timing.
        /// </summary>
        private static readonly int CsgDocumentFileFormatValidatorThresholdMs;
        private static readonly PerformanceTimeCounterSafe PerformanceCounter;
        /// <summary>
        /// Resolved once from the Ninject kernel and shared by every document validator instance.
        /// </summary>
        private static readonly ZipFileFormatValidator ZipValidator;
        private readonly IFileBytesMatcher fileBytesMatcher;
        private readonly ILoggingFacade loggingFacade;

        /// <summary>
        /// Each subclass supplies the Open XML Open method for its package type. It is called with
        /// the stream, false so the package opens read-only, and the open settings.
        /// </summary>
        protected abstract Func<Stream, bool, OpenSettings, OpenXmlPackage> DocumentFactory { get; }

        static DocumentFileFormatValidator()
        {
            IgnoredHResults = new List<int>
                              {
                                  -2146233088
                              };
            CsgDocumentFileFormatValidatorThresholdMs =
                ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "CsgDocumentFileFormatValidatorThresholdMs", 5000);
            PerformanceCounter = new PerformanceTimeCounterSafe("DocumentFileFormatValidator");

            ZipValidator = NinjectKernel.Instance.Get<ZipFileFormatValidator>();
        }

        protected DocumentFileFormatValidator(IFileBytesMatcher fileBytesMatcher, ILoggingFacade loggingFacade)
        {
            this.fileBytesMatcher = fileBytesMatcher;
            this.loggingFacade = loggingFacade;
        }

        public bool ValidateFileFormat(IFileInfoAdapter file, int? maxFileSizeBytes, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A small sibling lock file marks the document as unable to open, and the document
            // then counts as valid without being read.
            if (ValidateIfFileLocked(file))
            {
                return true;
            }

            using (var fileStream = FileRuleHelper.GetStreamOrNull(file, loggingFacade))
            {
                // A stream that cannot be obtained is accepted rather than failed.
                if (fileStream == null)
                {
                    return true;
                }

                // Empty files and files above the optional size limit are accepted unread; a null
                // limit means no limit.
                if (fileStream.Length == 0 ||
                    (maxFileSizeBytes.HasValue && fileStream.Length > maxFileSizeBytes.Value))
                {
                    return true;
                }

                // Get the first 5k bytes to validate for known user encrypted and DRM file signatures
                if (ValidateFileSignatures(file.FullName, fileStream, cancellationToken))
                {
                    return true;
                }

                // A file without the zip signature cannot be an Open XML package, so it is
                // rejected here without parsing.
                if (!ZipValidator.ValidateFileSignatures(fileStream, cancellationToken))
                {
                    return false;
                }

                if (ValidateDocument(file.FullName, fileStream, cancellationToken))
                {
                    return true;
                }
            }

            // Reached when parsing reports failure; the result then comes from the zip validator's
            // own full check of the file.
            return ZipValidator.ValidateFileFormat(file, maxFileSizeBytes, cancellationToken);
        }

        /// <summary>
        /// Looks beside the document for a lock file with a ~$ prefix, or checks the file itself if
        /// it already has that prefix. Example: for report.docx it checks ~$report.docx; if that
        /// file exists with 1 to 256 bytes, the document is flagged unable to open and true is
        /// returned. Any exception during the check is logged and treated as not locked.
        /// </summary>
        private bool ValidateIfFileLocked(IFileInfoAdapter file)
        {
            string fileToCheck = file.FullName;
            try
            {
                if (!file.Name.StartsWith("~$"))
                {
                    fileToCheck = Path.Combine(file.DirectoryName, $"~${file.Name}");
                }
                FileInfo fileInfo = new FileInfo(fileToCheck);
                if (fileInfo.Exists)
                {
                    long length = fileInfo.Length;
                    if ((length > 0) && (length <= 256))
                    {
                        file.SetUnableToOpen(true);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                loggingFacade.Log($"Unexpected exception when validating document lock file '{fileToCheck}' - {ex}");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Parses the stream in two passes: first as a zip archive to check the version needed to
        /// extract, then as an Open XML package through DocumentFactory. The document is valid when
        /// the package's DataParts is not null.
        /// </summary>
        private bool ValidateDocument(string fileName, Stream fileStream, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var sw = Stopwatch.StartNew();
            try
            {
                // Rewinds because the signature search has moved the stream position; the second
                // rewind below does the same after the zip pass.
                fileStream.Position = 0;
                using (var zipFile = new ZipFile(fileStream, 1, false, true))
                {
                    if (!zipFile.CheckVersionNeededToExtract())
                    {
                        return false;
                    }
                }
                fileStream.Position = 0;
                using (var package = DocumentFactory(fileStream, false, new OpenSettings { CompatibilityLevel = CompatibilityLevel.Version_2_20 }))
                {
                    return package.DataParts != null;
                }
            }
            catch (Exception ex) when (ex is ZipException)
            {
                return false;
            }
            catch (Exception ex) when (ex is OpenXmlPackageException &&
                                       ((OpenXmlPackageException)ex).Message.StartsWith("The document cannot be opened because there is an invalid part with an unexpected content type"))
            {
                // An unexpected content type in one part still counts as a valid document.
                return true;
            }
            catch (Exception ex) when (ex is InvalidOperationException &&
                                       ((InvalidOperationException)ex).Message.StartsWith("Specified part does not exist in the package"))
            {
                // A missing part also counts as valid rather than corrupt.
                return true;
            }
            catch (Exception ex)
            {
                // These types are expected parse failures: they are logged and the document is
                // rejected.
                var logException = ex is EndOfStreamException ||
                                   ex is FileFormatException ||
                                   ex is InvalidOperationException ||
                                   ex is InvalidDataException;

                // Other exceptions with an ignored HResult count as valid. This check runs before
                // the OpenXmlPackageException test, so a package exception with an ignored HResult
                // also returns true.
                if (!logException && HandleUnexpectedException(ex, fileName))
                {
                    return true;
                }

                if (!logException && ex is OpenXmlPackageException)
                {
                    logException = true;
                }

                if (logException)
                {
                    loggingFacade.Log($"Unexpected exception when validating document file '{fileName}' - {ex}");
                    return false;
                }

                // Any other exception without an ignored HResult propagates to the caller.
                throw;
            }
            finally
            {
                // Every run, including early returns and rethrows, records its elapsed time in the
                // shared counter.
                sw.Stop();
                PerformanceCounter.Enqueue((ulong)sw.ElapsedMilliseconds);
                if (sw.ElapsedMilliseconds > CsgDocumentFileFormatValidatorThresholdMs)
                {
                    loggingFacade.Log($"Elapsed: {sw.ElapsedMilliseconds} ms for {fileName}. Counter - {PerformanceCounter}");
                }
            }
        }

        private bool HandleUnexpectedException(Exception ex, string fileName)
        {
            // Matches on HResult alone, whatever the exception type.
            var ignoreException = IgnoredHResults.Contains(ex.HResult);
            if (ignoreException)
            {
                loggingFacade.Log($"Ignoring exception when validating document file '{fileName}' - {ex}");
            }

            return ignoreException;
        }

        private bool ValidateFileSignatures(string fileName, Stream fileStream, CancellationToken cancellationToken)
        {
            // True when either signature occurs within the first MaximumBytesToRead bytes of the
            // stream.
            return fileBytesMatcher.ContainsBytes(fileStream, new[] { UserEncryptedFileSignature, DrmFileSignature },
                                                  MaximumBytesToRead, cancellationToken);
        }
    }
}
