using System;

namespace WelmeVio.BA.BackupReporting
{
    /// <summary>
    /// Marks a localized report string that is a source string, and whether it is one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SourceStringAttribute : Attribute
    {
        private readonly bool isSourceString;

        public SourceStringAttribute(bool isSourceString)
        {
            this.isSourceString = isSourceString;
        }
    }
}
