/*
 * Shared checks for image validators. A file passes when its first bytes satisfy the subclass's
 * magic-number predicate and the image loader reports the subclass's ImageFormat. A failed magic
 * number is still accepted when the file starts with a RIFF container signature. Unreadable, empty
 * and oversized files are accepted without inspection. Expected decoding failures are logged and
 * reported as invalid, and other exceptions propagate.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.FileFormats.Validators.Common;
using WelmeVio.Ransomware.FileFormats.Wrappers;
using WelmeVio.Ransomware.Matchers;
using WelmeVio.Ransomware.Rules;

namespace WelmeVio.Ransomware.FileFormats.Validators.Images
{
    public abstract class ImageFileFormatValidator : IFileFormatValidator
    {
        /// <summary>
        /// Searched only within its own length, so it must sit at the very start of the file.
        /// </summary>
        private static readonly byte[] RiffFileSignature = { 0x52, 0x49, 0x46, 0x46 };
        private readonly IImageWrapper imageWrapper;
        private readonly IFileBytesMatcher fileBytesMatcher;
        private readonly ILoggingFacade loggingFacade;

        /// <summary>
        /// Compared with the RawFormat that the loaded image reports.
        /// </summary>
        protected abstract ImageFormat ImageFormat { get; }
        /// <summary>
        /// Receives a reader positioned at the start of the stream; reading past the end counts as
        /// a mismatch.
        /// </summary>
        protected abstract Func<BinaryReader, bool> MagicNumberPredicate { get; }

        protected ImageFileFormatValidator(IImageWrapper imageWrapper, IFileBytesMatcher fileBytesMatcher, ILoggingFacade loggingFacade)
        {
            this.imageWrapper = imageWrapper;
            this.fileBytesMatcher = fileBytesMatcher;
            this.loggingFacade = loggingFacade;
        }

        public bool ValidateFileFormat(IFileInfoAdapter file, int? maxFileSizeBytes, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var fileStream = FileRuleHelper.GetStreamOrNull(file, loggingFacade))
            {
                if (fileStream == null)
                {
                    // A stream that cannot be obtained is accepted rather than failed.
                    return true;
                }

                if (fileStream.Length == 0 ||
                    (maxFileSizeBytes.HasValue && fileStream.Length > maxFileSizeBytes.Value))
                {
                    // Empty files and files above the optional size limit pass unread; a null
                    // limit means no limit.
                    return true;
                }

                return ValidateFileImage(file.FullName, fileStream, cancellationToken);
            }
        }

        private bool ValidateFileImage(string fileName, Stream fileStream, CancellationToken cancellationToken)
        {
            if (!IsMagicNumberValid(fileName, fileStream))
            {
                // Reached only after a bad magic number, so any file starting with the RIFF
                // signature passes whatever follows.
                if (fileBytesMatcher.ContainsBytes(fileStream, new[] { RiffFileSignature }, RiffFileSignature.Length, cancellationToken))
                {
                    loggingFacade.Log(string.Format("Magic number is invalid for image file '{0}' but ignoring it as it has a RIFF container signature", fileName));
                    return true;
                }

                loggingFacade.Log(string.Format("Magic number is invalid for image file '{0}' and RIFF container signature is not present", fileName));
                return false;
            }

            try
            {
                using (var image = imageWrapper.LoadImage(fileStream))
                {
                    // The magic number alone isn't enough; the decoded format must also equal the
                    // subclass's format.
                    var isFileFormatValid = image.RawFormat.Equals(ImageFormat);
                    if (!isFileFormatValid)
                    {
                        loggingFacade.Log(string.Format("Format '{0}' is invalid for image file '{1}'", image.RawFormat,
                            fileName));
                    }

                    return isFileFormatValid;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates unchanged instead of being logged as a bad image.
                throw;
            }
            catch (Exception ex) when (ex is EndOfStreamException || ex is OutOfMemoryException ||
                                       ex.GetType() == typeof(ArgumentException))
            {
                // Only these decode failures reject the file. The exact type test excludes
                // ArgumentException subclasses such as ArgumentNullException, which propagate like
                // any other exception.
                loggingFacade.Log(string.Format("Unexpected exception when validating image file '{0}' - {1}", fileName, ex));
                return false;
            }
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private bool IsMagicNumberValid(string fileName, Stream fileStream)
        {
            try
            {
                // Rewinds so that the predicate always reads the file's first bytes.
                fileStream.Position = 0;
                // leaveOpen is true, so disposing the reader keeps the stream open for the later
                // RIFF search and image load.
                using (var reader = new BinaryReader(fileStream, new UTF8Encoding(), true))
                {
                    return MagicNumberPredicate(reader);
                }
            }
            catch (EndOfStreamException ex)
            {
                loggingFacade.Log(string.Format("EndOfStreamException when validating magic number for image file '{0}' - {1}", fileName, ex));
                // A file too short for the predicate's reads fails the magic-number check.
                return false;
            }
        }
    }
}
