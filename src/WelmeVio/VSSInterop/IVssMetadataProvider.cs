/*
 * Read side of stored backup metadata: the backup document XML, each writer's metadata XML, and
 * the system-state flag that IVssMetadataSaver only sets.
 */
using System.Collections.Generic;

namespace WelmeVio.VSSInterop
{
    public interface IVssMetadataProvider
    {
        bool HasSystemStateBackup { get; }

        string BackupDocumentXml { get; }

        IEnumerable< string > WriterMetadataXml { get; }
    }
}
