/*
 * Declares the option sets and progress stages for the wrapper: bit-flag enums for volume kinds,
 * restore and reverse options and simulated errors, plus plain numeric enums for log verbosity and
 * for restore and reverse-incremental stages. Each flag value is a distinct power of two, so flags
 * combine with bitwise OR.
 */
using System;

namespace Lazarus.LazarusWrapper
{
    /// <summary>
    /// VolumeUndefined is 0, so Enum.HasFlag(VolumeUndefined) returns true for any value; test it
    /// by equality instead.
    /// </summary>
    [Flags]
    public enum VolumeFlags
    {
        // Managed flags
        VolumeUndefined = 0,
        VolumeData = 1,
        VolumeOS = 2,
        VolumeSystem = 4,
        VolumeRecovery = 8,
        VolumeEmpty = 0x10,
        VolumeOEM = 0x20,
        VolumeHidden = 0x40,
        VolumeCritical = 0x80,
        VolumeVSS = 0x100,
    }

    /// <summary>
    /// Values rise from 0 to 4.
    /// </summary>
    public enum LogLevel
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Debug = 4,
    }

    [Flags]
    public enum RestoreFlags
    {
        Default = 0,
        Verify = 1,                 // Verify data
        RandomizeAllIds = 2,        // Create new disk and partition signatures
        RestoreForcePartitioning = 4,
    }

    [Flags]
    public enum ReverseFlags
    {
        None = 0,
        DeleteParentVSSIfOK = 1,
        UseParentVSSIfError = 2,
        Verify = 4,
        DisableRetry = 8,
    }

    [Flags]
    public enum SimulateErrorFlags
    {
        DisableAll = 0,
        VhdxRead = 1,
        VhdxWrite = 0x2,
        FileCopy = 0x4,
        ReverseIncrStage = 0x8,
        ForceReverseParentDrift = 0x10,
        /// <summary>
        /// 0xFF sets all eight low bits: the five named bits (together 0x1F) plus three unnamed
        /// ones.
        /// </summary>
        EnableAll = 0xFF,
    }

    /// <summary>
    /// Values run 0 to 15; 5 to 10 are the sub-steps within ProcessVolume.
    /// </summary>
    public enum RestoreStage
    {
        None = 0,

        // Restore partitioning
        DiskPartitioning = 1,
        DiskPartitioningDone = 2,

        // Restore all discovered volumes
        ProcessingVolumes = 3,

        // Restore individual volume
        ProcessVolume = 4,
        VolumeNone = 5,
        VolumeMountVirtualDisk = 6,
        VolumeLockingVolume = 7,
        VolumeCopyingData = 8,
        VolumeVerification = 9,
        VolumeDone = 10,

        // Restore registry changes
        RegistryChanges = 11,
        RegistryChangesDone = 12,

        // Rebuild mounted device database
        SyncMountedDevices = 13,
        SyncMountedDevicesDone = 14,

        Done = 15,
    }

    public enum ReverseIncrementalsStage
    {
        None = 0,
        CheckInputArgs = 1,
        ChangesStart = 2,
        ChangeImage = 3,
        ChangeVerification = 4,
        ChangesDone = 5,
        Done = 6,
    };

    public enum ReverseMethod
    {
        /// <summary>
        /// Implicitly 0, with RevertPartial 1.
        /// </summary>
        Create,
        RevertPartial
    }
}
