/*
 * Wraps a non-null string as a forensic source with one entry, named from the execution key and
 * data type with a .txt extension, for example k.T.txt for key k and type T.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.BA.ForensicData.Sources
{
    public class ForensicDataCollectorStringSource : ForensicDataCollectorSource
    {
        private readonly string source;

        public ForensicDataCollectorStringSource(string source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            this.source = source;
        }

        public override Dictionary<string, string> GetOutput(string executionKey, ForensicDataType dataType)
        {
            return new Dictionary<string, string>
            {
                {  $"{executionKey}.{dataType}.txt", source }
            };
        }
    }
}
