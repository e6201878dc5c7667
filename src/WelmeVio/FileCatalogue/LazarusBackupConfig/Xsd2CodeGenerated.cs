/*
 * Gives each XML-mapped configuration type T string, stream and file serialization, cloning and
 * override hooks through one base class constrained to T itself. Each closed T gets its own lazily
 * created XmlSerializer. The overloads that return bool wrap the throwing ones and report failure
 * as false, plus the caught exception where asked. Loading a file retries once after an
 * InvalidOperationException, rewriting the legacy namespace into the current one before parsing
 * again.
 */
namespace LazarusBackupConfig {
    
    /// <summary>
    /// The self-referencing constraint lets static members return and cast to the concrete derived
    /// type.
    /// </summary>
    public class Xsd2CodeGenerated<T> where T : Xsd2CodeGenerated<T> {
        
        /// <summary>
        /// Static fields exist once per closed generic type, so each T keeps its own serializer.
        /// </summary>
        private static System.Xml.Serialization.XmlSerializer serializer;
        
        private const string LegacyNamespace = "http://www.vendor.example/types";
        
        private const string CurrentNamespace = "https://www.vendor.example/types";
        
        protected T _unfixedOriginal;
        
        /// <summary>
        /// Calls the virtual Initialize, so a derived override runs before the derived constructor
        /// body. XmlSerializer also goes through this parameterless constructor when deserializing.
        /// </summary>
        public Xsd2CodeGenerated() {
            this.Initialize();
        }
        
        private static System.Xml.Serialization.XmlSerializer Serializer {
            get {
                if (serializer == null) {
                    serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                }
                return serializer;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string LoadedFileName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public T UnfixedOriginal {
            get {
                return this._unfixedOriginal;
            }
            protected set {
                this._unfixedOriginal = value;
            }
        }
        
        public virtual string Serialize() {
            // Serializes into memory, then rewinds so the reader starts at the first byte.
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream()) {
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(memoryStream)) {
                    return streamReader.ReadToEnd();
                }
            }
        }
        
        /// <summary>
        /// Never throws: on failure obj is default(T) and exception holds the cause.
        /// </summary>
        public static bool Deserialize(string xml, out T obj, out System.Exception exception) {
            exception = null;
            obj = default(T);
            try {
                obj = Deserialize(xml);
                return true;
            }
            catch (System.Exception ex) {
                exception = ex;
                return false;
            }
        }
        
        public static bool Deserialize(string xml, out T obj) {
            System.Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }
        
        /// <summary>
        /// Throws on malformed XML or XML that does not map to T.
        /// </summary>
        public static T Deserialize(string xml) {
            using (System.IO.StringReader stringReader = new System.IO.StringReader(xml)) {
                return ((T)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
            }
        }
        
        public static T Deserialize(System.IO.Stream stream) {
            return ((T)(Serializer.Deserialize(stream)));
        }
        
        public virtual bool SaveToFile(string fileName, out System.Exception exception) {
            exception = null;
            try {
                this.SaveToFile(fileName);
                return true;
            }
            catch (System.Exception ex) {
                exception = ex;
                return false;
            }
        }
        
        /// <summary>
        /// CreateText creates or overwrites the file, and the written text ends with a line break.
        /// </summary>
        public virtual void SaveToFile(string fileName) {
            string xmlString = this.Serialize();
            System.IO.FileInfo xmlFile = new System.IO.FileInfo(fileName);
            using (System.IO.StreamWriter streamWriter = xmlFile.CreateText()) {
                streamWriter.WriteLine(xmlString);
                streamWriter.Close();
            }
        }
        
        public static bool LoadFromFile(string fileName, out T obj, out System.Exception exception) {
            exception = null;
            obj = default(T);
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (System.Exception ex) {
                exception = ex;
                return false;
            }
        }
        
        public static bool LoadFromFile(string fileName, out T obj) {
            System.Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }
        
        /// <summary>
        /// Any InvalidOperationException, not only a namespace mismatch, triggers one retry. The
        /// catch rewinds the still-open stream, reads it as text, swaps every occurrence of the
        /// legacy namespace for the current one and parses again. A second failure propagates.
        /// </summary>
        public static T LoadFromFile(string fileName) {
            using (System.IO.FileStream file = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
                try {
                    return Deserialize(file);
                }
                catch (System.InvalidOperationException) {
                    file.Seek(0, System.IO.SeekOrigin.Begin);
                    string xmlString = new System.IO.StreamReader(file).ReadToEnd();
                    return Deserialize(xmlString.Replace(LegacyNamespace, CurrentNamespace));
                }
            }
        }
        
        /// <summary>
        /// Returns false without reading when the file is missing. LoadedFileName is set only after
        /// a successful load.
        /// </summary>
        public static bool LoadFile(string fileName, out T obj, bool logErrors = false) {
            System.Exception exception;
            bool loaded = false;
            if (System.IO.File.Exists(fileName)) {
                loaded = LoadFromFile(fileName, out obj, out exception);
            }
            else {
                obj = default(T);
            }
            if (loaded) {
                obj.LoadedFileName = fileName;
            }
            return loaded;
        }
        
        /// <summary>
        /// Runs the SavingToFile hook first so a derived type can adjust state before it is
        /// written. Failures come back as false, with the exception dropped.
        /// </summary>
        public bool SaveFile(string fileName) {
            this.SavingToFile();
            System.Exception exception;
            return this.SaveToFile(fileName, out exception);
        }
        
        protected virtual void SavingToFile() {
        }
        
        protected virtual void Initialize() {
        }
        
        /// <summary>
        /// Makes a deep copy through an XML round trip, so XmlIgnore members such as LoadedFileName
        /// and UnfixedOriginal are not copied. Cloned is then called with the new object.
        /// </summary>
        public virtual T Clone() {
            T clone = Deserialize(this.Serialize());
            this.Cloned(clone);
            return clone;
        }
        
        public virtual void Cloned(object clone) {
        }
    }
}
