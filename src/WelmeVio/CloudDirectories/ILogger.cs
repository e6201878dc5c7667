/*
 * Declares an internal logging contract with a single method that takes a format pattern and
 * values, leaving the output target to implementers.
 */
using System.Reactive.Threading.Tasks;
using System.Security.Cryptography;
using WelmeVio.Async;
using WelmeVio.Core;
using Directory = System.IO.Directory;
using DirectoryInfo = System.IO.DirectoryInfo;
using File = System.IO.File;
using FileInfo = System.IO.FileInfo;
using FileStream = System.IO.FileStream;
using FileSystemInfo = System.IO.FileSystemInfo;

namespace WelmeVio.CloudDirectories
{
    internal interface ILogger
    {
        /// <summary>
        /// Callers may pass any number of values through the params array, including none.
        /// </summary>
        void Log(string format, params object[] args);
    }
}
