/*
 * Declares the validator for the 7z archive MIME type. It only supplies a two-byte file signature
 * to the archive base class, which uses that signature for its checks.
 */
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.FileFormats.Validators.Attributes;
using WelmeVio.Ransomware.Matchers;

namespace WelmeVio.Ransomware.FileFormats.Validators.Archives
{
    [FileFormatValidator("application/x-7z-compressed")]
    public class SevenZipFileFormatValidator : ArchiveFileFormatValidator
    {
        public SevenZipFileFormatValidator(IFileBytesMatcher fileBytesMatcher, ILoggingFacade loggingFacade)
            : base(fileBytesMatcher, loggingFacade)
        {
        }

        protected override byte[] ArchiveTypeFileSignature
        {
            get { return new byte[] { 0x37, 0x7A }; }
        }
    }
}
