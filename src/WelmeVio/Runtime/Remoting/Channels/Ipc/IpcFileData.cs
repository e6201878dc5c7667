/*
 * Envelope that carries one remoting message across the pipe: the object URI, the transport
 * headers, the body bytes and a per-call Guid. The sender builds it from the formatter's headers
 * and stream, and ToString turns it into Base64 text of its BinaryFormatter form. The receiver
 * rebuilds it with CreateFromString. Deserialization goes through a binder that admits only this
 * assembly's types and a fixed list of framework types. While it runs, an assembly-resolve hook
 * loads dependencies from this assembly's folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace WelmeVio.Runtime.Remoting.Channels.Ipc
{
    [Serializable]
    public class IpcFileData
    {
        private Guid m_Guid;

        private string m_URI;
        private ITransportHeaders m_Header;
        /// <summary>
        /// The whole body is copied once in the constructor, and the stream property wraps it
        /// afresh on each read.
        /// </summary>
        internal Byte[] m_StreamBytes;

        public Guid Guid
        {
            get
            {
                return m_Guid;
            }
            // Also stamps the Guid into the headers under "cortexRequestGuid", so m_Header must
            // already be set. The constructor assigns the headers first, and null headers make
            // this setter throw.
            set
            {
                m_Guid = value;
                m_Header["cortexRequestGuid"] = m_Guid.ToString();
            }
        }

        public IpcFileData(string url, ITransportHeaders headers, Stream stream)
        {
            string unusedVar;
            string parsedUrl =
                IpcChannelHelper.Parse(url, out unusedVar);

            if (parsedUrl == null)
            {
                unusedVar = url;
            }
            m_URI = unusedVar;
            m_Header = headers;
            this.Guid = Guid.NewGuid();

            m_StreamBytes = new Byte[stream.Length];
            stream.Read(m_StreamBytes, 0, (int)stream.Length);
            stream.Position = 0;
        }

        public string URI
        {
            get
            {
                return m_URI;
            }
        }

        public ITransportHeaders header
        {
            get
            {
                return m_Header;
            }
        }

        public Stream stream
        {
            get
            {
                // Returns a new read-only stream on every call, so each consumer starts at
                // position 0 and cannot change the stored bytes.
                return new MemoryStream(m_StreamBytes, false);
            }
        }

        /// <summary>
        /// Throws FormatException for text that is not Base64. Throws SerializationException for
        /// any type the binder refuses.
        /// </summary>
        public static IpcFileData CreateFromString(string request)
        {
            Byte[] bytes = Convert.FromBase64String(request);
            MemoryStream mstream = new MemoryStream(bytes);
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new IpcFileDataBinder();
            IpcFileData result = null;
            
            try
            {
                // The resolve hook is attached only for this call and is removed in finally, even
                // when deserialization throws. Removing it with a new delegate instance works
                // because delegates compare equal by target and method.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                result = (IpcFileData)formatter.Deserialize(mstream);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                mstream.Close();
            }
            return result;
        }

        private sealed class IpcFileDataBinder : SerializationBinder
        {
            private static readonly string[] s_Allowed =
            {
                "mscorlib|System.Guid", "mscorlib|System.String", "mscorlib|System.Byte[]",
                "mscorlib|System.Object[]", "mscorlib|System.Collections.ArrayList",
                "mscorlib|System.Collections.Hashtable", "mscorlib|System.Collections.DictionaryEntry",
                "mscorlib|System.Collections.CaseInsensitiveComparer", "mscorlib|System.Collections.CaseInsensitiveHashCodeProvider",
                "mscorlib|System.Globalization.CompareInfo", "mscorlib|System.Runtime.Remoting.Channels.TransportHeaders",
                "System.Runtime.Remoting|System.Runtime.Remoting.Channels.BaseTransportHeaders"
            };

            /// <summary>
            /// Compares only the simple assembly name, so version and key are ignored: "mscorlib,
            /// Version=..." becomes "mscorlib", and "mscorlib|System.Guid" then matches the list.
            /// Types from this assembly are looked up first by name. A type found neither way
            /// throws.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                string asmName = new AssemblyName(assemblyName).Name;
                Assembly own = typeof(IpcFileData).Assembly;
                if (asmName == own.GetName().Name)
                {
                    Type ownType = own.GetType(typeName, false);
                    if (ownType != null)
                        return ownType;
                }
                if (Array.IndexOf(s_Allowed, asmName + "|" + typeName) >= 0)
                {
                    Type type = Type.GetType(typeName + ", " + assemblyName, false);
                    if (type != null)
                        return type;
                }
                throw new SerializationException("Type not permitted: " + typeName);
            }
        }

        /// <summary>
        /// Resolves a missing dependency by loading name.dll from the folder that holds this
        /// assembly. Requests for satellite resource assemblies return null and stay unresolved.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            AssemblyName assemblyName = new AssemblyName(args.Name);
            string name = assemblyName.Name;
            if (!name.EndsWith(".resources", StringComparison.InvariantCultureIgnoreCase))
            {
                return Assembly.LoadFile(Path.Combine(Path.GetDirectoryName(typeof(IpcFileData).Assembly.Location), name + ".dll"));
            }
            return null;
        }

        public override string ToString()
        {
            // Serializes with no binder, so every part of the object, down to the headers, must be
            // serializable. ToArray still returns the buffer after Close is called on a
            // MemoryStream.
            IFormatter formatter = new BinaryFormatter();
            MemoryStream mstream = new MemoryStream();

            formatter.Serialize(mstream, this);
            mstream.Close();
            Byte[] bytes = mstream.ToArray();

            return Convert.ToBase64String(bytes);
        } // string ToString() 
    }// class IpcFileData
}
