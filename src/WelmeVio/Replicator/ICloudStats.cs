using System;

namespace WelmeVio.Replicator
{
    /// <summary>
    /// Totals of a cloud backup run as its report section shows them: files and bytes processed,
    /// the new or changed part and what was actually uploaded, and the run's start and end.
    /// </summary>
    public interface ICloudStats
    {
        ulong FilesProcessed { get; }
        ulong BytesProcessed { get; }
        ulong NewOrChangedFiles { get; }
        ulong NewOrChangedSize { get; }
        ulong ActualTransferredSize { get; }
        DateTime StartTime { get; }
        DateTime EndTime { get; }
    }
}
