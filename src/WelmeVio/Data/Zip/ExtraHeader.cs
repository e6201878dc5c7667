/*
 * Defines the common base for zip extra fields and a typed list to hold them. Each subclass is
 * identified by a 16-bit signature and implements CreateInstance, Read and Write against an
 * ItemHeader. Write returns the number of bytes it emitted, including the 4-byte signature and
 * length prefix. ExtraHeaderList wraps ListBase with ExtraHeader-typed accessors and a lookup by
 * signature.
 */
using WelmeVio.Data.Utils.Collections;
using System;
using System.IO;

namespace WelmeVio.Data.Zip
{
    internal abstract class ExtraHeader
    {
        private short m_signature;

        public abstract ExtraHeader CreateInstance(ItemHeader header);
        public abstract bool Read(ItemHeader header, byte[] data, int offset, int size, bool fromCentralHeader);
        public abstract short Write(ItemHeader header, BinaryWriter writer, bool forCentralHeader);

        private ExtraHeader() { } // Never called directly by derived classes.

        protected ExtraHeader(short signature)
        {
            m_signature = signature;
        }

        public short Signature
        {
            get { return m_signature; }
        }

        /// <summary>
        /// Subclasses return true to override this default.
        /// </summary>
        public virtual bool Volatile { get { return false; } }
    }

    internal class ExtraHeaderList : ListBase
    {
        internal ExtraHeaderList() : base() { }
        internal ExtraHeaderList(ExtraHeaderList template) : base(template) { }

        // Typed array access methods.

        public bool Contains(ExtraHeader value) { return ListContains(value); }
        public int IndexOf(ExtraHeader value) { return ListIndexOf(value); }
        public ExtraHeader this[int index] { get { return (ExtraHeader)ListGetItem(index); } }
        public void RemoveAt(int index) { ListRemoveAt(index); }
        public void Insert(int index, ExtraHeader value) { ListInsert(index, value); }
        public void Remove(ExtraHeader value) { ListRemove(value); }
        public void Clear() { ListClear(); }
        public int Add(ExtraHeader value) { return ListAdd(value); }
        public void AddRange(ExtraHeader[] values)
        {
            foreach (ExtraHeader i in values)
                Add(i);
        }

        // More advanced finder methods.

        public ExtraHeader Find(short signature)
        {
            // Returns the first entry whose signature matches, or null when none does; later
            // entries with the same signature are not reached.
            foreach (ExtraHeader h in this)
                if (h.Signature == signature)
                    return h;

            return null;
        }

        // Overriden properties and methods

        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Runs the base validation first, then rejects any value that is not an ExtraHeader, so
        /// the casts in the indexer and in Find hold.
        /// </summary>
        protected override void OnValidate(object value)
        {
            base.OnValidate(value);

            if (!(value is ExtraHeader))
                throw new ArgumentException("Only ExtraHeader types can be added to a ExtraHeaderList.", "value");
        }
    }
}
