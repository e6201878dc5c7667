/*
 * Typed list of ExtraHeader objects built on ListBase, rejecting other types through the
 * validation hook and offering lookup by signature.
 */
using System;
using System.Collections;
using WelmeVio.Data.Utils.Collections;

namespace WelmeVio.Data.Legacy.Zip
{
    internal class ExtraHeaderList : ListBase
    {
        internal ExtraHeaderList()
        {
        }

        internal ExtraHeaderList(ExtraHeaderList template)
            : base(template)
        {
        }

        public bool Contains(ExtraHeader value)
        {
            return ListContains(value);
        }

        public int IndexOf(ExtraHeader value)
        {
            return ListIndexOf(value);
        }

        public ExtraHeader this[int index]
        {
            get { return (ExtraHeader)ListGetItem(index); }
        }

        public void RemoveAt(int index)
        {
            ListRemoveAt(index);
        }

        public void Insert(int index, ExtraHeader value)
        {
            ListInsert(index, value);
        }

        public void Remove(ExtraHeader value)
        {
            ListRemove(value);
        }

        public void Clear()
        {
            ListClear();
        }

        public int Add(ExtraHeader value)
        {
            return ListAdd(value);
        }

        /// <summary>
        /// Adds one element at a time, so a failing element leaves the earlier ones in the list.
        /// </summary>
        public void AddRange(ExtraHeader[] values)
        {
            foreach (ExtraHeader value in values)
                Add(value);
        }

        /// <summary>
        /// Linear scan that returns the first header with the signature, or null; if several share
        /// a signature, later ones are never returned.
        /// </summary>
        public ExtraHeader Find(short signature)
        {
            foreach (ExtraHeader header in (IEnumerable)this)
            {
                if (header.Signature == signature)
                    return header;
            }
            return null;
        }

        public override bool IsFixedSize
        {
            get { return false; }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Any value that is not an ExtraHeader throws ArgumentException.
        /// </summary>
        protected override void OnValidate(object value)
        {
            base.OnValidate(value);
            if (!(value is ExtraHeader))
                throw new ArgumentException("Only ExtraHeader types can be added to a ExtraHeaderList.", "value");
        }
    }
}
