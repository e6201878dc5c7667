/*
 * Validates PNG images through the shared image validator: it checks the full eight-byte header,
 * then the format the image loader reports. Partial MIME matching makes the other image validators
 * fallbacks.
 */
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.FileFormats.Validators.Attributes;
using WelmeVio.Ransomware.FileFormats.Wrappers;
using WelmeVio.Ransomware.Matchers;
using System;
using System.Drawing.Imaging;
using System.IO;

namespace WelmeVio.Ransomware.FileFormats.Validators.Images
{
    [FileFormatValidator("image/png", EnablePartialMimeTypeMatch = true)]
    public class PngImageFileFormatValidator : ImageFileFormatValidator
    {
        public PngImageFileFormatValidator(IImageWrapper imageWrapper, IFileBytesMatcher fileBytesMatcher, ILoggingFacade loggingFacade)
            : base(imageWrapper, fileBytesMatcher, loggingFacade)
        {
        }

        protected override ImageFormat ImageFormat
        {
            get { return ImageFormat.Png; }
        }

        /// <summary>
        /// Compares all eight header bytes as one little-endian 64-bit value. A file shorter than
        /// eight bytes throws EndOfStreamException, which the base class reports as an invalid
        /// magic number.
        /// </summary>
        protected override Func<BinaryReader, bool> MagicNumberPredicate
        {
            // reader.ReadUInt64 always reads low-endian so we need to reverse the byte order
            // aka of 0x89504E470D0A1A0A
            get { return reader => reader.ReadUInt64() == 727905341920923785L; }
        }
    }
}
