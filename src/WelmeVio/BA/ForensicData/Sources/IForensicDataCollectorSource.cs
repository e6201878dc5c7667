/*
 * A disposable source that gives string-to-string output for an execution key and a forensic data
 * type.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.BA.ForensicData.Sources
{
    // Design motivated by NVelocity.
    public interface IForensicDataCollectorSource : IDisposable
    {
        Dictionary<string, string> GetOutput(string executionKey, ForensicDataType dataType);
    }
}
