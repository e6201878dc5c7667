/*
 * Wraps FileInfo objects or path strings in FileInfoAdapter instances, one at a time, as lazy
 * sequences, or as materialized lists. A null input, single or sequence, yields null rather than
 * an exception or an empty result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using WelmeVio.Ransomware.Common.FileSystem;

namespace WelmeVio.Ransomware.Common.Extensions
{
    public static class FileInfoExtensions
    {
        public static IFileInfoAdapter ToFileInfoAdapter(this FileInfo file)
        {
            return file == null ? null : new FileInfoAdapter(file);
        }

        public static IFileInfoAdapter ToFileInfoAdapter(this string filePath)
        {
            return filePath == null ? null : new FileInfoAdapter(filePath);
        }

        public static IEnumerable<IFileInfoAdapter> ToFileInfoAdapter(this IEnumerable<FileInfo> files)
        {
            // Select is deferred, so each enumeration of the result builds a fresh FileInfoAdapter
            // for every item.
            return files?.Select(f => new FileInfoAdapter(f));
        }

        public static IEnumerable<IFileInfoAdapter> ToFileInfoAdapter(this IEnumerable<string> filePaths)
        {
            return filePaths?.Select(f => new FileInfoAdapter(f));
        }

        public static List<IFileInfoAdapter> ToFileInfoAdapterList(this IEnumerable<FileInfo> files)
        {
            // The Cast is needed because List<T> is invariant: ToList on the Select alone would
            // give List<FileInfoAdapter>, not List<IFileInfoAdapter>.
            return files?.Select(f => new FileInfoAdapter(f)).Cast<IFileInfoAdapter>().ToList();
        }

        public static List<IFileInfoAdapter> ToFileInfoAdapterList(this IEnumerable<string> filePaths)
        {
            return filePaths?.Select(f => new FileInfoAdapter(f)).Cast<IFileInfoAdapter>().ToList();
        }

        public static List<IFileInfoAdapter> ToFileInfoAdapterList(this IEnumerable<IFileInfoAdapter> files)
        {
            // Always copies into a new list, even when the source already is one.
            return files?.ToList();
        }
    }
}
