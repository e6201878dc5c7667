/*
 * Collects objects in a list and disposes them together. Dispose(true) walks the list from head to
 * tail and calls Dispose on each item that implements IDisposable, skipping the rest.
 * Dispose(false) does nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr { namespace interop {

    class marshal_context : IDisposable
    {
        /// <summary>
        /// Insertion order is disposal order, since DisposeCleanUpList walks from the first node.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();
        public marshal_context()
        {
        }

        private void DisposeCleanUpList()
        {
            foreach (object item in this._clean_up_list)
            {
                IDisposable disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeCleanUpList();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Has no members or state.
        /// </summary>
        public class CleanUpEntry
        {
            public CleanUpEntry()
            {
            }
        }
    }

}}
