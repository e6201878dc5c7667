/*
 * Validates spreadsheet documents of the spreadsheetml MIME type. It passes
 * SpreadsheetDocument.Open as the package factory, and all the checking happens in
 * DocumentFileFormatValidator.
 */
using System;
using System.IO;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.FileFormats.Validators.Attributes;
using WelmeVio.Ransomware.Matchers;
using DocumentFormat.OpenXml.Packaging;

namespace WelmeVio.Ransomware.FileFormats.Validators.Documents
{
    [FileFormatValidator("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")]
    public class ExcelFileFormatValidator : DocumentFileFormatValidator
    {
        public ExcelFileFormatValidator(IFileBytesMatcher fileBytesMatcher, ILoggingFacade loggingFacade)
            : base(fileBytesMatcher, loggingFacade)
        {
        }

        protected override Func<Stream, bool, OpenSettings, OpenXmlPackage> DocumentFactory
        {
            // The base class calls this with the stream, read-only access and its fixed open
            // settings.
            get { return SpreadsheetDocument.Open; }
        }
    }
}
