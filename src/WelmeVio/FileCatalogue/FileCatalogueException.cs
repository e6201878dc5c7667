/*
 * Defines FileCatalogueException as the common base for catalogue errors, along with several
 * derived exceptions that each add no fields, only a fixed set of constructors. Every type is
 * marked Serializable and has a protected constructor taking SerializationInfo and
 * StreamingContext, which lets binary serialization rebuild it. Callers can catch the base type to
 * handle any of them.
 */
using System;
using System.Runtime.Serialization;

namespace WelmeVio.FileCatalogue
{
    [Serializable]
    public class FileCatalogueException
        : Exception
    {
        public FileCatalogueException(string description, Exception innerException)
            : base(description, innerException)
        {
        }

        public FileCatalogueException(string description)
            : base(description)
        {
        }

        public FileCatalogueException()
        { }

        protected FileCatalogueException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable]
    public class WbadminGetBackupVolumesException : FileCatalogueException
    {
        public WbadminGetBackupVolumesException(string description, Exception innerException) : base(description, innerException)
        {}
        protected WbadminGetBackupVolumesException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}
    }

    [Serializable]
    public class WbadminNoBackedUpVolumeDetected : FileCatalogueException
    {
        /// <summary>
        /// No message is passed, so the default message from Exception is used.
        /// </summary>
        public WbadminNoBackedUpVolumeDetected()
        {
        }

        protected WbadminNoBackedUpVolumeDetected(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

 

    [Serializable]
    public class WbadminGetLastVersionException : FileCatalogueException
    {
        public WbadminGetLastVersionException(string description, Exception innerException)
            : base(description, innerException)
        {
        }
        protected WbadminGetLastVersionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class UnableToLocateVHDException : FileCatalogueException
    {
        /// <summary>
        /// The file name becomes the exception's message, with no added wording.
        /// </summary>
        public UnableToLocateVHDException(string vhdFilename)
            : base(vhdFilename)
        {
        }
        protected UnableToLocateVHDException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class BackupCatalogueException : FileCatalogueException
    {
        public BackupCatalogueException(string description, Exception innerException)
            : base(description, innerException)
        {
        }
        protected BackupCatalogueException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class VHDMountToolAPINotAvailableException : FileCatalogueException
    {
        /// <summary>
        /// As with the other parameterless constructors, the message is the default one from
        /// Exception.
        /// </summary>
        public VHDMountToolAPINotAvailableException()
        {
        }
        protected VHDMountToolAPINotAvailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
