using System;
using System.IO;
using System.Text;
using WelmeVio.Data.Utils.Streams;
using WelmeVio.Data.Compression.Formats;
using WelmeVio.Data.Utils.Security.Ssl;

namespace WelmeVio.Data.Ftp.Engine
{
    /// <summary>
    /// Governs the way data is passed over the data connection.
    /// </summary>
    internal class FtpDataFormat
    {
        // Object declarations
        private FtpEngine m_engine;
        private RepresentationTypeOption m_encodingOption;
        /// <summary>
        /// Binary by default, so no text conversion is applied unless ASCII is selected.
        /// </summary>
        private RepresentationType m_representationType = RepresentationType.Binary;
        private StructureType m_structureType;
        private TransferMode m_transferMode;

        /// <summary>
        /// Initializes the FtpDataFormat object.
        /// </summary>
        /// <param name="engine">The FtpEngine object generating this object.</param>
        public FtpDataFormat(FtpEngine engine)
        {
            if (engine == null)
                throw new ArgumentNullException("engine");
            m_engine = engine;
        }

        /// <summary>
        /// Gets the engine generating this object.
        /// </summary>
        public FtpEngine Engine
        {
            get { return m_engine; }
        }

        /// <summary>
        /// Gets the representation to use for transferring data.
        /// </summary>
        public RepresentationType RepresentationType
        {
            get { return m_representationType; }
            set
            {
                // Enum.IsDefined rejects integers cast to the enum that match no declared member.
                if (!Enum.IsDefined(typeof(RepresentationType), value))
                    throw new ArgumentException("Invalid encoding format.", "RepresentationType");
                m_representationType = value;
            }
        }

        /// <summary>
        /// Gets extra settings for the representation to use when transferring data.
        /// </summary>
        public RepresentationTypeOption RepresentationTypeOption
        {
            get { return m_encodingOption; }
            set
            {
                if (!Enum.IsDefined(typeof(RepresentationTypeOption), value))
                    throw new ArgumentException("Invalid encoding format option.", "RepresentationTypeOption");
                m_encodingOption = value;
            }
        }

        /// <summary>
        /// Gets the mode in which data is being sent.
        /// </summary>
        public StructureType StructureType
        {
            get { return m_structureType; }
            set
            {
                if (!Enum.IsDefined(typeof(StructureType), value))
                    throw new ArgumentException("Invalid structure type.", "StructureType");
                m_structureType = value;
            }
        }

        /// <summary>
        /// Gets the mode in which data is being sent.
        /// </summary>
        public TransferMode TransferMode
        {
            get { return m_transferMode; }
            set
            {
                if (!Enum.IsDefined(typeof(TransferMode), value))
                    throw new ArgumentException("Invalid transfer mode.", "TransferMode");
                m_transferMode = value;
            }
        }

        /// <summary>
        /// Retrieves an FTP stream with the provided configuration.
        /// </summary>
        /// <param name="socket">The socket to get the stream from.</param>
        /// <returns>The stream to use for the data transfer.</returns>
        public Stream GetStream(SecureSocket socket)
        {
            return GetStream(socket, null);
        }

        /// <summary>
        /// Retrieves an FTP stream with the provided configuration.
        /// </summary>
        /// <param name="socket">The socket to get the stream from.</param>
        /// <param name="startingBuffer">The array of bytes to prepend to the stream data.</param>
        /// <returns>The stream to use for the data transfer.</returns>
        public Stream GetStream(SecureSocket socket, byte[] startingBuffer)
        {
            if (socket == null)
                throw new ArgumentNullException("socket");
            // TotalMilliseconds is a double, while socket timeouts take an int. For example, 30
            // days (2,592,000,000 ms) is clamped to int.MaxValue, about 24.8 days.
            int timeout = (int)Math.Min(Engine.DefaultTimeout.TotalMilliseconds, int.MaxValue);
            socket.ReceiveTimeout = timeout;
            socket.SendTimeout = timeout;
            Stream stream = new SecureNetworkStream(socket, true);
            // Bytes left over from the proxy handshake are prepended, so they are read before the
            // socket data.
            if (startingBuffer != null)
                stream = new CombinedStream(startingBuffer, stream);

            // Check for encoding
            if (RepresentationType == RepresentationType.Ascii)
            {
                // To ASCII
                stream = new FtpAsciiDataStream(stream);
            }
            else if (RepresentationType != RepresentationType.Binary)
            {
                // Any representation other than ASCII or binary fails here, even though the setter
                // accepted it.
                throw new FtpInternalException("This encoding format is not supported.");
            }

            // Check for compression
            if (TransferMode == TransferMode.ZLibCompressed)
            {
                // Compression is the outermost layer, wrapped over any ASCII conversion.
                stream = new ZLibCompressedStream(stream, WelmeVio.Data.Compression.CompressionMethod.Deflated,
                    Compression.CompressionLevel.Normal);
            }
            return stream;
        }

        /// <summary>
        /// Destroys this object.
        /// </summary>
        public void Close()
        {
            // Release resources we no longer need
            m_engine = null;
        }
    }
}
