/*
 * One progress report: a file path, a byte size and a completion flag.
 */
using System;
using WelmeVio.Traverser;

namespace WelmeVio.Restore
{
    public interface IFileProgressInfo
    {
        Path Path { get; }
        UInt64 Size { get; }
        bool Completed { get; }
    }
}
