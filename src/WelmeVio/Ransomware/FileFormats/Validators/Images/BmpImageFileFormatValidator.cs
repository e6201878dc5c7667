/*
 * Validates BMP images through the shared image validator: it checks the header bytes, then the
 * format the image loader reports. Partial MIME matching makes the other image validators
 * fallbacks when this one rejects a file.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.FileFormats.Validators.Attributes;
using WelmeVio.Ransomware.FileFormats.Wrappers;
using WelmeVio.Ransomware.Matchers;

namespace WelmeVio.Ransomware.FileFormats.Validators.Images
{
    [FileFormatValidator("image/bmp", EnablePartialMimeTypeMatch = true)]
    public class BmpImageFileFormatValidator : ImageFileFormatValidator
    {
        public BmpImageFileFormatValidator(IImageWrapper imageWrapper, IFileBytesMatcher fileBytesMatcher, ILoggingFacade loggingFacade)
            : base(imageWrapper, fileBytesMatcher, loggingFacade)
        {
        }

        protected override ImageFormat ImageFormat
        {
            get { return ImageFormat.Bmp; }
        }

        protected override Func<BinaryReader, bool> MagicNumberPredicate
        {
            // Reads four bytes little-endian and masks to the low 16 bits, so only the first two
            // bytes of the file are compared. Files shorter than four bytes throw and fail the
            // check.
            get { return reader => (reader.ReadUInt32() & 0x0000FFFF) == 0x00004D42; }
        }
    }
}
