/*
 * Marks a validator class with the exact MIME types it handles. EnablePartialMimeTypeMatch lets
 * FileValidator also fall back to other validators that share the MIME prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Ransomware.FileFormats.Validators.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FileFormatValidatorAttribute : Attribute
    {
        public FileFormatValidatorAttribute(params string[] mimeTypes)
        {
            MimeTypes = mimeTypes.ToList();
        }

        public List<string> MimeTypes { get; }
        public bool EnablePartialMimeTypeMatch { get; set; }
    }
}
