/*
 * Wraps a stream so that bytes pass through a ZCrypt cipher, exposes a zip archive's settings by
 * forwarding them to its handler, and defines the event arguments and event set used while zip
 * files are read, built and split across disks. ZCryptStream encrypts on Write and decrypts on
 * Read, while seeking, length and flushing go straight to the inner stream. ZipArchive's instance
 * properties and update calls delegate to m_zipHandler and route failures through
 * PrepareException, so callers get file-system exceptions tied to this archive.
 * DefaultExtraHeaders converts between flag values and the static header list held by ZipHandler.
 * ZipEvents hands out ZipEventsSession objects and raises each of its events only when a handler
 * is attached.
 */
namespace WelmeVio.Data.Legacy.Zip
{
    /// <summary>
    /// The direction is fixed at construction. A decrypting instance never writes a header because
    /// its m_header stays empty. An encrypting instance still has a Read that calls Decrypt.
    /// </summary>
    internal class ZCryptStream : global::System.IO.Stream
    {
        /// <summary>
        /// Set at the end of Dispose. Every public member except Close checks it first through
        /// CheckIfDisposed.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Cleared to null on dispose, so after that the disposed check must stop any access before
        /// this field is used.
        /// </summary>
        private global::System.IO.Stream m_innerStream;
        private ZCrypt m_zcrypt;
        /// <summary>
        /// When true, disposing leaves the inner stream open for its owner; the default of false
        /// closes it.
        /// </summary>
        private bool m_transient;
        /// <summary>
        /// Ensures the header goes out once, ahead of the first data bytes, and never again.
        /// </summary>
        private bool m_headerWritten;
        /// <summary>
        /// Starts empty; only the encrypting constructor fills it through ZCrypt's out parameter,
        /// so a decrypting stream writes no header.
        /// </summary>
        private byte[] m_header = new byte[0];

        /// <summary>
        /// The password must be non-null and non-empty, and userSeed goes to ZCrypt in both modes.
        /// With encrypt true, ZCrypt builds the cipher and returns the header bytes to prepend.
        /// With false, ZCrypt is given the inner stream instead. The inner stream's read or write
        /// ability is not checked here.
        /// </summary>
        public ZCryptStream(global::System.IO.Stream inner, string password, long userSeed, bool encrypt)
        {
            if (inner == null)
            {
                throw new global::System.ArgumentNullException("inner");
            }
            if (password == null)
            {
                throw new global::System.ArgumentNullException("password");
            }
            if (password.Length == 0)
            {
                throw new global::System.ArgumentException("The password is an empty string.", "password");
            }
            m_innerStream = inner;
            if (encrypt)
            {
                m_zcrypt = new ZCrypt(password, userSeed, out m_header);
            }
            else
            {
                m_zcrypt = new ZCrypt(inner, password, userSeed);
            }
        }
        public override bool CanRead
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.CanRead;
            }
        }
        public override bool CanSeek
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.CanSeek;
            }
        }
        public override bool CanWrite
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.CanWrite;
            }
        }
        /// <summary>
        /// Length and Position are those of the inner stream. In encrypt mode they therefore
        /// include the header bytes once these are written.
        /// </summary>
        public override long Length
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.Length;
            }
        }
        public override long Position
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.Position;
            }
            set
            {
                CheckIfDisposed();
                m_innerStream.Position = value;
            }
        }
        /// <summary>
        /// Can change at any time before disposal; the value at dispose time decides whether the
        /// inner stream is closed.
        /// </summary>
        public bool Transient
        {
            get
            {
                CheckIfDisposed();
                return m_transient;
            }
            set
            {
                CheckIfDisposed();
                m_transient = value;
            }
        }
        public override void Flush()
        {
            CheckIfDisposed();
            m_innerStream.Flush();
        }
        /// <summary>
        /// Seek, SetLength and the Position setter pass straight to the inner stream without
        /// involving the cipher.
        /// </summary>
        public override long Seek(long offset, global::System.IO.SeekOrigin origin)
        {
            CheckIfDisposed();
            return m_innerStream.Seek(offset, origin);
        }
        public override void SetLength(long value)
        {
            CheckIfDisposed();
            m_innerStream.SetLength(value);
        }
        /// <summary>
        /// Reads straight into the caller's buffer, then runs Decrypt over only the bytes that
        /// arrived. For example, a request for 512 bytes that returns 10 passes just those 10 to
        /// the cipher. A return of 0 means end of stream and skips Decrypt.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            CheckIfDisposed();
            // CanRead itself re-checks disposal before asking the inner stream.
            if (!CanRead)
            {
                throw new global::System.NotSupportedException("The stream does not support reading.");
            }
            ValidateBufferArguments(buffer, offset, count);
            int bytesRead = m_innerStream.Read(buffer, offset, count);
            if (bytesRead != 0)
            {
                m_zcrypt.Decrypt(buffer, offset, bytesRead);
            }
            return bytesRead;
        }
        /// <summary>
        /// Before any data, the header is written if it is pending. Crypt then runs over the
        /// caller's buffer range, and that same range is written. Whatever Crypt leaves in buffer
        /// is therefore what reaches the inner stream.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            CheckIfDisposed();
            if (!CanWrite)
            {
                throw new global::System.NotSupportedException("The stream does not support writing.");
            }
            ValidateBufferArguments(buffer, offset, count);
            // A zero-count write passes validation and still emits a pending header.
            if (!m_headerWritten && m_header.Length != 0)
            {
                m_innerStream.Write(m_header, 0, m_header.Length);
                m_headerWritten = true;
            }
            m_zcrypt.Crypt(buffer, offset, count);
            m_innerStream.Write(buffer, offset, count);
        }
        /// <summary>
        /// Disposes with disposing true and suppresses the finalizer, so the inner stream is closed
        /// unless Transient is set.
        /// </summary>
        public override void Close()
        {
            Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs Dispose(false), which drops the inner stream reference without closing it.
        /// </summary>
        ~ZCryptStream()
        {
            Dispose(false);
        }
        /// <summary>
        /// Repeated calls return early through m_disposed. Flush failures are swallowed so that a
        /// broken inner stream cannot stop the disposed state from being reached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }
            try
            {
                // Must run before the inner reference is cleared and before m_disposed is set,
                // because Flush checks disposal and uses the inner stream.
                Flush();
            }
            catch
            {
            }
            if (disposing && !m_transient)
            {
                m_innerStream.Close();
            }
            m_innerStream = null;
            m_disposed = true;
        }
        /// <summary>
        /// Checks, in order, for a null buffer, a negative offset, a negative count, and then
        /// whether count fits after offset. For example, a 100-byte buffer with offset 90 allows
        /// count up to 10 and rejects 11. An offset past the end fails the last check whenever
        /// count is 0 or more.
        /// </summary>
        private static void ValidateBufferArguments(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new global::System.ArgumentNullException("buffer");
            }
            if (offset < 0)
            {
                WelmeVio.Data.Legacy.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The offset cannot be less than zero.");
            }
            if (count < 0)
            {
                WelmeVio.Data.Legacy.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count cannot be less than zero.");
            }
            if (count > buffer.Length - offset)
            {
                WelmeVio.Data.Legacy.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count exceeds the buffer's remaining length after offset.");
            }
        }
        private void CheckIfDisposed()
        {
            if (m_disposed)
            {
                throw new global::System.ObjectDisposedException("ZCryptStream", "Cannot access a stream once it has been closed.");
            }
        }
    }
    public partial class ZipArchive : WelmeVio.Data.Legacy.Zip.ZippedFolder, WelmeVio.Data.Legacy.FileSystem.IBatchUpdateable
    {
        /// <summary>
        /// Each signature ties one header class to its ExtraHeaders flag: UnicodeExtraHeader,
        /// FileTimesExtraHeader and ExtendedTimeStampExtraHeader. The DefaultExtraHeaders getter
        /// and setter both match on ExtraHeader.Signature.
        /// </summary>
        private const short UnicodeSignature = 21838;
        private const short FileTimesSignature = 10;
        private const short ExtendedTimeStampSignature = 21589;

        /// <summary>
        /// Passes FileSystemEvents.Empty and null user data to the fuller constructor.
        /// </summary>
        public ZipArchive(WelmeVio.Data.Legacy.FileSystem.AbstractFile zipFile)
            : this(WelmeVio.Data.Legacy.FileSystem.FileSystemEvents.Empty, null, zipFile)
        {
        }
        public override string Comment
        {
            get
            {
                try
                {
                    return m_zipHandler.ZipComment;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
            set
            {
                // 65535 is the largest value a 16-bit unsigned length holds. The check counts
                // characters and runs before the handler sees the value.
                if (value.Length > 65535)
                {
                    throw new global::System.ArgumentException("The zip comment can not exceed 65535 characters.");
                }
                try
                {
                    m_zipHandler.ZipComment = value;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        /// <summary>
        /// The password, encryption and compression defaults below only forward to the handler. Any
        /// rule on their values is enforced there, and errors come back through PrepareException.
        /// </summary>
        public virtual string DefaultDecryptionPassword
        {
            get
            {
                try
                {
                    return m_zipHandler.DefaultDecryptionPassword;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
            set
            {
                try
                {
                    m_zipHandler.DefaultDecryptionPassword = value;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        public virtual string DefaultEncryptionPassword
        {
            get
            {
                try
                {
                    return m_zipHandler.DefaultEncryptionPassword;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
            set
            {
                try
                {
                    m_zipHandler.DefaultEncryptionPassword = value;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        public virtual WelmeVio.Data.Zip.EncryptionMethod DefaultEncryptionMethod
        {
            get
            {
                try
                {
                    return m_zipHandler.DefaultEncryptionMethod;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
            set
            {
                try
                {
                    m_zipHandler.DefaultEncryptionMethod = value;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        public virtual int DefaultEncryptionStrength
        {
            get
            {
                try
                {
                    return m_zipHandler.DefaultEncryptionStrength;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
            set
            {
                try
                {
                    m_zipHandler.DefaultEncryptionStrength = value;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        public virtual WelmeVio.Data.Legacy.Compression.CompressionMethod DefaultCompressionMethod
        {
            get
            {
                try
                {
                    return m_zipHandler.DefaultCompressionMethod;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
            set
            {
                try
                {
                    m_zipHandler.DefaultCompressionMethod = value;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        public virtual WelmeVio.Data.Legacy.Compression.CompressionLevel DefaultCompressionLevel
        {
            get
            {
                try
                {
                    return m_zipHandler.DefaultCompressionLevel;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
            set
            {
                try
                {
                    m_zipHandler.DefaultCompressionLevel = value;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        /// <summary>
        /// Read-only. Returns the handler's LastZipFile, which is also what PrepareException stamps
        /// on zip exceptions that lack a file.
        /// </summary>
        public WelmeVio.Data.Legacy.FileSystem.AbstractFile ZipFile
        {
            get
            {
                try
                {
                    return m_zipHandler.LastZipFile;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        public WelmeVio.Data.Legacy.Zip.Sfx.SfxPrefix SfxPrefix
        {
            get
            {
                try
                {
                    return m_zipHandler.SfxPrefix;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
            set
            {
                try
                {
                    m_zipHandler.SfxPrefix = value;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        /// <summary>
        /// SplitSize, SplitNameFormat and AllowSpanning are stored by the handler; no range check
        /// happens at this level.
        /// </summary>
        public long SplitSize
        {
            get
            {
                try
                {
                    return m_zipHandler.SplitSize;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
            set
            {
                try
                {
                    m_zipHandler.SplitSize = value;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        public WelmeVio.Data.Zip.SplitNameFormat SplitNameFormat
        {
            get
            {
                try
                {
                    return m_zipHandler.SplitNameFormat;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
            set
            {
                try
                {
                    m_zipHandler.SplitNameFormat = value;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        public bool AllowSpanning
        {
            get
            {
                try
                {
                    return m_zipHandler.AllowSpanning;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
            set
            {
                try
                {
                    m_zipHandler.AllowSpanning = value;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        /// <summary>
        /// Static and not wrapped in try/catch, so handler errors reach the caller unchanged;
        /// PrepareException needs an instance.
        /// </summary>
        public static WelmeVio.Data.Legacy.FileSystem.AbstractFolder DefaultTempFolder
        {
            get
            {
                return ZipHandler.DefaultTempFolder;
            }
            set
            {
                ZipHandler.DefaultTempFolder = value;
            }
        }
        /// <summary>
        /// Per-archive temp folder, kept apart from the static DefaultTempFolder.
        /// </summary>
        public WelmeVio.Data.Legacy.FileSystem.AbstractFolder TempFolder
        {
            get
            {
                try
                {
                    return m_zipHandler.TempFolder;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
            set
            {
                try
                {
                    m_zipHandler.TempFolder = value;
                }
                catch (global::System.Exception except)
                {
                    throw PrepareException(except);
                }
            }
        }
        /// <summary>
        /// Static, so it reads and edits the single list on ZipHandler rather than anything per
        /// archive.
        /// </summary>
        public static WelmeVio.Data.Zip.ExtraHeaders DefaultExtraHeaders
        {
            get
            {
                // Builds flags from the shared list and ignores signatures other than the three
                // known ones; a duplicate header only sets its flag again. For example, a list
                // holding a Unicode header and one unknown header yields just Unicode.
                WelmeVio.Data.Zip.ExtraHeaders headers = WelmeVio.Data.Zip.ExtraHeaders.None;
                foreach (ExtraHeader header in ZipHandler.DefaultExtraHeaders)
                {
                    switch (header.Signature)
                    {
                        case FileTimesSignature:
                            headers |= WelmeVio.Data.Zip.ExtraHeaders.FileTimes;
                            break;
                        case ExtendedTimeStampSignature:
                            headers |= WelmeVio.Data.Zip.ExtraHeaders.ExtendedTimeStamp;
                            break;
                        case UnicodeSignature:
                            headers |= WelmeVio.Data.Zip.ExtraHeaders.Unicode;
                            break;
                    }
                }
                return headers;
            }
            set
            {
                WelmeVio.Data.Zip.ExtraHeaders known =
                    WelmeVio.Data.Zip.ExtraHeaders.Unicode
                    | WelmeVio.Data.Zip.ExtraHeaders.FileTimes
                    | WelmeVio.Data.Zip.ExtraHeaders.ExtendedTimeStamp;
                // A value with any bit outside the three known flags is rejected before the list
                // is touched. None passes and removes all three known headers.
                if ((value & known) != value)
                {
                    throw new global::System.ArgumentException("Unknown extra header flag.", "DefaultExtraHeaders");
                }

                // Each of the three blocks adds its header when the flag is set and none is found,
                // or removes the found header when the flag is clear. Other headers stay
                // untouched. For example, a list of Unicode and FileTimes with value FileTimes |
                // ExtendedTimeStamp loses Unicode, keeps FileTimes and gains a new
                // ExtendedTimeStamp header.
                ExtraHeader header = ZipHandler.DefaultExtraHeaders.Find(UnicodeSignature);
                if ((value & WelmeVio.Data.Zip.ExtraHeaders.Unicode) == WelmeVio.Data.Zip.ExtraHeaders.Unicode)
                {
                    if (header == null)
                    {
                        ZipHandler.DefaultExtraHeaders.Add(new UnicodeExtraHeader());
                    }
                }
                else if (header != null)
                {
                    ZipHandler.DefaultExtraHeaders.Remove(header);
                }

                header = ZipHandler.DefaultExtraHeaders.Find(FileTimesSignature);
                if ((value & WelmeVio.Data.Zip.ExtraHeaders.FileTimes) == WelmeVio.Data.Zip.ExtraHeaders.FileTimes)
                {
                    if (header == null)
                    {
                        ZipHandler.DefaultExtraHeaders.Add(new FileTimesExtraHeader());
                    }
                }
                else if (header != null)
                {
                    ZipHandler.DefaultExtraHeaders.Remove(header);
                }

                header = ZipHandler.DefaultExtraHeaders.Find(ExtendedTimeStampSignature);
                if ((value & WelmeVio.Data.Zip.ExtraHeaders.ExtendedTimeStamp) == WelmeVio.Data.Zip.ExtraHeaders.ExtendedTimeStamp)
                {
                    if (header == null)
                    {
                        ZipHandler.DefaultExtraHeaders.Add(new ExtendedTimeStampExtraHeader());
                    }
                }
                else if (header != null)
                {
                    ZipHandler.DefaultExtraHeaders.Remove(header);
                }
            }
        }
        /// <summary>
        /// The parameterless overloads pass FileSystemEvents.Empty and null user data.
        /// </summary>
        public void BeginUpdate()
        {
            BeginUpdate(WelmeVio.Data.Legacy.FileSystem.FileSystemEvents.Empty, null);
        }
        /// <summary>
        /// A fresh session is created from the events, pointed at this archive and handed to
        /// AddRefModify. EndUpdate mirrors this with a new session and ReleaseModify.
        /// </summary>
        public void BeginUpdate(WelmeVio.Data.Legacy.FileSystem.FileSystemEvents events, object userData)
        {
            // Checked outside the try, so this ArgumentNullException is thrown as is rather than
            // passing through PrepareException.
            if (events == null)
            {
                throw new global::System.ArgumentNullException("events");
            }
            try
            {
                WelmeVio.Data.Legacy.FileSystem.FileSystemEventsSession session = events.CreateSession(this, userData);
                session.CurrentItem = this;
                m_zipHandler.AddRefModify(session);
            }
            catch (global::System.Exception except)
            {
                throw PrepareException(except);
            }
        }
        public void EndUpdate()
        {
            EndUpdate(WelmeVio.Data.Legacy.FileSystem.FileSystemEvents.Empty, null);
        }
        public void EndUpdate(WelmeVio.Data.Legacy.FileSystem.FileSystemEvents events, object userData)
        {
            if (events == null)
            {
                throw new global::System.ArgumentNullException("events");
            }
            try
            {
                WelmeVio.Data.Legacy.FileSystem.FileSystemEventsSession session = events.CreateSession(this, userData);
                session.CurrentItem = this;
                m_zipHandler.ReleaseModify(session);
            }
            catch (global::System.Exception except)
            {
                throw PrepareException(except);
            }
        }
        /// <summary>
        /// Returns the exception to throw rather than throwing it, so each caller writes throw
        /// PrepareException(except). A file-system exception comes back as the same instance with
        /// missing context filled in. Other exceptions pass through if ExceptionFilter treats them
        /// as public, and are otherwise wrapped in FileSystemInternalException with this archive.
        /// </summary>
        private global::System.Exception PrepareException(global::System.Exception except)
        {
            WelmeVio.Data.Legacy.FileSystem.FileSystemException fileSystemException = except as WelmeVio.Data.Legacy.FileSystem.FileSystemException;
            if (fileSystemException != null)
            {
                ZipException zipException = except as ZipException;
                // This test sits inside the FileSystemException branch, so it only applies when
                // except is both kinds. It fills ZipFile from the handler's LastZipFile only if
                // none is set.
                if (zipException != null && zipException.ZipFile == null)
                {
                    zipException.ZipFile = m_zipHandler.LastZipFile;
                }
                // An Item already set by deeper code is kept; only an empty one is pointed at this
                // archive.
                if (fileSystemException.Item == null)
                {
                    fileSystemException.Item = this;
                }
                return fileSystemException;
            }
            if (WelmeVio.Data.Legacy.Utils.Exceptions.ExceptionFilter.IsPublicException(except))
            {
                return except;
            }
            return new WelmeVio.Data.Legacy.FileSystem.FileSystemInternalException(this, except);
        }
    }
    /// <summary>
    /// Carries one disk request to DiskRequired handlers. Reason and DiskNumber are fixed, while a
    /// handler may replace ZipFile, SplitSize and Action, each with the same check the constructor
    /// applies.
    /// </summary>
    public class DiskRequiredEventArgs : WelmeVio.Data.Legacy.FileSystem.FileSystemEventArgs
    {
        private WelmeVio.Data.Zip.DiskRequiredReason m_reason;
        private WelmeVio.Data.Legacy.FileSystem.AbstractFile m_zipFile;
        private int m_number;
        private long m_splitSize;
        private WelmeVio.Data.Zip.DiskRequiredAction m_action;

        /// <summary>
        /// Internal, so only this assembly creates instances. Rejects undefined enum values, a null
        /// file, disk numbers below 1 and negative split sizes; a split size of 0 is allowed.
        /// </summary>
        internal DiskRequiredEventArgs(WelmeVio.Data.Zip.DiskRequiredReason reason, WelmeVio.Data.Legacy.FileSystem.AbstractFile zipFile, int diskNumber, long splitSize, WelmeVio.Data.Zip.DiskRequiredAction defaultAction)
        {
            if (!global::System.Enum.IsDefined(typeof(WelmeVio.Data.Zip.DiskRequiredReason), reason))
            {
                throw new global::System.ArgumentException("Unknown reason.", "reason");
            }
            if (zipFile == null)
            {
                throw new global::System.ArgumentNullException("zipFile");
            }
            if (diskNumber < 1)
            {
                WelmeVio.Data.Legacy.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("diskNumber", diskNumber, "The disk number cannot be less than 1.");
            }
            if (splitSize < 0L)
            {
                WelmeVio.Data.Legacy.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("splitSize", splitSize, "The split size cannot be less than zero.");
            }
            if (!global::System.Enum.IsDefined(typeof(WelmeVio.Data.Zip.DiskRequiredAction), defaultAction))
            {
                throw new global::System.ArgumentException("Unknown default action.", "defaultAction");
            }
            m_reason = reason;
            m_zipFile = zipFile;
            m_number = diskNumber;
            m_splitSize = splitSize;
            m_action = defaultAction;
        }
        public WelmeVio.Data.Zip.DiskRequiredReason Reason
        {
            get
            {
                return m_reason;
            }
        }
        public WelmeVio.Data.Legacy.FileSystem.AbstractFile ZipFile
        {
            get
            {
                return m_zipFile;
            }
            // Refuses null, so the args always refer to some file after a handler runs.
            set
            {
                if (value == null)
                {
                    throw new global::System.ArgumentNullException("value", "The next zip file segment cannot be null.");
                }
                m_zipFile = value;
            }
        }
        public int DiskNumber
        {
            get
            {
                return m_number;
            }
        }
        public long SplitSize
        {
            get
            {
                return m_splitSize;
            }
            set
            {
                if (value < 0L)
                {
                    WelmeVio.Data.Legacy.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("value", value, "The split size cannot be less than zero.");
                }
                m_splitSize = value;
            }
        }
        public WelmeVio.Data.Zip.DiskRequiredAction Action
        {
            get
            {
                return m_action;
            }
            // Enum.IsDefined accepts only named members, so an integer cast to the enum that
            // matches none of them is rejected.
            set
            {
                if (!global::System.Enum.IsDefined(typeof(WelmeVio.Data.Zip.DiskRequiredAction), value))
                {
                    throw new global::System.ArgumentException("Unknown action.", "value");
                }
                m_action = value;
            }
        }
    }
    /// <summary>
    /// Each Wants property reports whether its event has at least one subscriber. They are virtual,
    /// so a subclass can override them alongside the matching On methods.
    /// </summary>
    public class ZipEvents : WelmeVio.Data.Legacy.FileSystem.FileSystemEvents
    {
        public ZipEvents() { }
        public event WelmeVio.Data.Legacy.Zip.ReadingZipItemProgressionEventHandler ReadingZipItemProgression;
        public event WelmeVio.Data.Legacy.Zip.BuildingZipItemProgressionEventHandler BuildingZipItemProgression;
        public event WelmeVio.Data.Legacy.Zip.BuildingZipByteProgressionEventHandler BuildingZipByteProgression;
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Obsolete("This event is no longer raised as the zip file is now created directly in its final destination. You can use the GatheringZipContentByteProgression event to retrieve progress information during the step preceding the creation of the zip file.")]
        public event WelmeVio.Data.Legacy.Zip.CopyingZipByteProgressionEventHandler CopyingZipByteProgression;
        public event WelmeVio.Data.Legacy.Zip.GatheringZipContentByteProgressionEventHandler GatheringZipContentByteProgression;
        public event WelmeVio.Data.Legacy.Zip.DiskRequiredEventHandler DiskRequired;
        /// <summary>
        /// Each call returns a new ZipEventsSession bound to this object, the sender and the user
        /// data. ZipArchive.BeginUpdate and EndUpdate obtain such sessions when given a ZipEvents.
        /// </summary>
        public override WelmeVio.Data.Legacy.FileSystem.FileSystemEventsSession CreateSession(object sender, object userData)
        {
            return new ZipEventsSession(this, sender, userData);
        }
        protected internal virtual bool WantsReadingZipItemProgression { get { return ReadingZipItemProgression != null; } }
        protected internal virtual bool WantsBuildingZipItemProgression { get { return BuildingZipItemProgression != null; } }
        protected internal virtual bool WantsBuildingZipByteProgression { get { return BuildingZipByteProgression != null; } }
        protected internal virtual bool WantsCopyingZipByteProgression { get { return CopyingZipByteProgression != null; } }
        protected internal virtual bool WantsGatheringZipContentByteProgression { get { return GatheringZipContentByteProgression != null; } }
        protected internal virtual bool WantsDiskRequired { get { return DiskRequired != null; } }
        /// <summary>
        /// Each On method runs the base ValidateParams before raising, even when no handler is
        /// attached, and then raises only if a subscriber exists.
        /// </summary>
        protected internal virtual void OnReadingZipItemProgression(object sender, WelmeVio.Data.Legacy.FileSystem.ItemProgressionEventArgs e)
        {
            ValidateParams(sender, e);
            if (ReadingZipItemProgression != null)
            {
                ReadingZipItemProgression(sender, e);
            }
        }
        protected internal virtual void OnBuildingZipItemProgression(object sender, WelmeVio.Data.Legacy.FileSystem.ItemProgressionEventArgs e)
        {
            ValidateParams(sender, e);
            if (BuildingZipItemProgression != null)
            {
                BuildingZipItemProgression(sender, e);
            }
        }
        protected internal virtual void OnBuildingZipByteProgression(object sender, WelmeVio.Data.Legacy.FileSystem.ByteProgressionEventArgs e)
        {
            ValidateParams(sender, e);
            if (BuildingZipByteProgression != null)
            {
                BuildingZipByteProgression(sender, e);
            }
        }
        /// <summary>
        /// Still raises the obsolete event when called and a handler is attached.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Obsolete("This method should no longer be called as the zip file is now created directly in its final destination. You can override OnGatheringZipContentByteProgression to retrieve progress information during the step preceding the creation of the zip file.")]
        protected internal virtual void OnCopyingZipByteProgression(object sender, WelmeVio.Data.Legacy.FileSystem.ByteProgressionEventArgs e)
        {
            ValidateParams(sender, e);
            if (CopyingZipByteProgression != null)
            {
                CopyingZipByteProgression(sender, e);
            }
        }
        protected internal virtual void OnGatheringZipContentByteProgression(object sender, WelmeVio.Data.Legacy.FileSystem.ByteProgressionEventArgs e)
        {
            ValidateParams(sender, e);
            if (GatheringZipContentByteProgression != null)
            {
                GatheringZipContentByteProgression(sender, e);
            }
        }
        /// <summary>
        /// The handler receives the same e object, so any ZipFile, SplitSize or Action it sets
        /// stays on that instance for the code that raised the event.
        /// </summary>
        protected internal virtual void OnDiskRequired(object sender, WelmeVio.Data.Legacy.Zip.DiskRequiredEventArgs e)
        {
            ValidateParams(sender, e);
            if (DiskRequired != null)
            {
                DiskRequired(sender, e);
            }
        }
    }
}
