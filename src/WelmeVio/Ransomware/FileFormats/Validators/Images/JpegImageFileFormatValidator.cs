/*
 * Validates JPEG images through the shared image validator: it checks the first four header bytes,
 * then the format the image loader reports. Partial MIME matching makes the other image validators
 * fallbacks.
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
    [FileFormatValidator("image/jpeg", EnablePartialMimeTypeMatch = true)]
    public class JpegImageFileFormatValidator : ImageFileFormatValidator
    {
        public JpegImageFileFormatValidator(IImageWrapper imageWrapper, IFileBytesMatcher fileBytesMatcher, ILoggingFacade loggingFacade)
            : base(imageWrapper, fileBytesMatcher, loggingFacade)
        {
        }

        protected override ImageFormat ImageFormat
        {
            get { return ImageFormat.Jpeg; }
        }

        protected override Func<BinaryReader, bool> MagicNumberPredicate
        {
            // ReadUInt16 always reads low-endian so we need to reverse the byte order
            get
            {
                return reader =>
                       {
                           ushort low = reader.ReadUInt16();
                           ushort high = reader.ReadUInt16();
                           // Example: bytes FF D8 FF E1 read as low 0xD8FF and high 0xE1FF, and
                           // 0xE1FF & 0xE0FF is 0xE0FF, so the file passes. The mask requires the
                           // third byte to be FF and the fourth to have its top three bits set.
                           return low == 0xD8FF && (high & 0xE0FF) == 0xE0FF;
                       };
            }
        }
    }
}
