/*
 * Per-step copy callback that returns a CopyFileCallbackAction, given the files, the state, the
 * total size and the bytes transferred.
 */
using System.IO;

namespace WelmeVio.IO
{
    public delegate CopyFileCallbackAction CopyFileCallback(FileInfo source, FileInfo destination, object state, long totalFileSize, long totalBytesTransferred);
}
