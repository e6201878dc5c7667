/*
 * Base for forensic sources that map file names to text content, with a Dispose that does nothing
 * unless a derived class overrides it.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.BA.ForensicData.Sources
{
    public abstract class ForensicDataCollectorSource : IForensicDataCollectorSource, IDisposable
    {
        public abstract Dictionary<string, string> GetOutput(string executionKey, ForensicDataType dataType);

        public virtual void Dispose()
        {
        }

    }
}
