/*
 * Settable record of a found file-system object carrying its own number, name, size, times and
 * path, plus a parent number.
 */
using System;

namespace WelmeVio.FileCatalogue.Searchable {
    public interface IFileSystemObject {
        uint ObjectNo { get; set; }
        string Name { get; set; }
        long Size { get; set; }
        DateTime Created { get; set; }
        DateTime Modified { get; set; }
        string Path { get; set; }
        uint ParentNo { get; set; }
    }
}
