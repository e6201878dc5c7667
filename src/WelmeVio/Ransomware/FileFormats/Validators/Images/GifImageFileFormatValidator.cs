/*
 * Validates GIF images through the shared image validator: it checks the header bytes, then the
 * format the image loader reports. Partial MIME matching makes the other image validators
 * fallbacks when this one rejects a file.
 */
using System;
using System.Drawing.Imaging;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.FileFormats.Validators.Attributes;
using WelmeVio.Ransomware.FileFormats.Wrappers;
using WelmeVio.Ransomware.Matchers;
using System.IO;

namespace WelmeVio.Ransomware.FileFormats.Validators.Images
{
    [FileFormatValidator("image/gif", EnablePartialMimeTypeMatch = true)]
    public class GifImageFileFormatValidator : ImageFileFormatValidator
    {
        public GifImageFileFormatValidator(IImageWrapper imageWrapper, IFileBytesMatcher fileBytesMatcher, ILoggingFacade loggingFacade)
            : base(imageWrapper, fileBytesMatcher, loggingFacade)
        {
        }

        protected override ImageFormat ImageFormat
        {
            get { return ImageFormat.Gif; }
        }

        protected override Func<BinaryReader, bool> MagicNumberPredicate
        {
            // The mask keeps the low three bytes of the little-endian read, so the first three
            // bytes of the file are compared and the fourth is ignored. Files shorter than four
            // bytes throw and fail the check.
            get { return reader => (reader.ReadUInt32() & 0x00FFFFFF) == 0x00464947; }
        }
    }
}
