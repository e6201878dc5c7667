using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Exceptions;
using System;

namespace WelmeVio.Data.Zip
{
    /// <summary>
    /// A sub-class of FileSystemEventArgs that provides arguments to the DiskRequired event.
    /// </summary>
    public class DiskRequiredEventArgs : FileSystemEventArgs
    {
        /// <summary>
        /// Reason and DiskNumber are fixed at construction; ZipFile, SplitSize and Action can be
        /// changed by the handler.
        /// </summary>
        private DiskRequiredReason m_reason;
        private AbstractFile m_zipFile;
        private int m_number;
        private long m_splitSize;
        private DiskRequiredAction m_action;

        /// <summary>
        /// Every argument is checked here and each setter repeats its check, so a handler can only
        /// leave values the caller can act on. The disk number must be at least 1 and the split
        /// size at least zero.
        /// </summary>
        internal DiskRequiredEventArgs(DiskRequiredReason reason, AbstractFile zipFile, int diskNumber, long splitSize, DiskRequiredAction defaultAction)
        {
            if (!Enum.IsDefined(typeof(DiskRequiredReason), reason))
                throw new ArgumentException("Unknown reason.", "reason");

            if (zipFile == null)
                throw new ArgumentNullException("zipFile");

            if (diskNumber < 1)
                ThrowException.ThrowArgumentOutOfRangeException("diskNumber", diskNumber, "The disk number cannot be less than 1.");

            if (splitSize < 0)
                ThrowException.ThrowArgumentOutOfRangeException("splitSize", splitSize, "The split size cannot be less than zero.");

            if (!Enum.IsDefined(typeof(DiskRequiredAction), defaultAction))
                throw new ArgumentException("Unknown default action.", "defaultAction");

            m_reason = reason;
            m_zipFile = zipFile;
            m_number = diskNumber;
            m_splitSize = splitSize;
            m_action = defaultAction;
        }

        /// <summary>
        /// The reason why a disk is required.
        /// </summary>
        public DiskRequiredReason Reason
        {
            get { return m_reason; }
        }

        /// <summary>
        /// The zip file with which to create the next segment.
        /// </summary>
        public AbstractFile ZipFile
        {
            get { return m_zipFile; }
            // A handler may supply a different segment file, but never null.
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value", "The next zip file segment cannot be null.");

                m_zipFile = value;
            }
        }

        /// <summary>
        /// The next disk number. It is the 1-based sequential index of the zip file segment to be created.
        /// </summary>
        public int DiskNumber
        {
            get { return m_number; }
        }

        /// <summary>
        /// The amount of bytes to write into the next zip file segment or zero to continue until the end of the current item or the
        /// zip file.
        /// </summary>
        public long SplitSize
        {
            get { return m_splitSize; }
            set
            {
                if (value < 0)
                    ThrowException.ThrowArgumentOutOfRangeException("value", value, "The split size cannot be less than zero.");

                m_splitSize = value;
            }
        }

        /// <summary>
        /// The action to be performed.
        /// </summary>
        public DiskRequiredAction Action
        {
            get { return m_action; }
            // Rejects anything outside the declared DiskRequiredAction members, such as an integer
            // cast to the enum.
            set
            {
                if (!Enum.IsDefined(typeof(DiskRequiredAction), value))
                    throw new ArgumentException("Unknown action.", "value");

                m_action = value;
            }
        }
    }
}
