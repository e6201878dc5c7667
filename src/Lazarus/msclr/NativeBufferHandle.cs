/*
 * Owns a native buffer pointer and frees it by passing it to Module1.abu. The public Dispose runs
 * Dispose(true) and then suppresses finalization.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr { namespace interop {

    class NativeBufferHandle : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        private unsafe void ReleaseOnDispose()
        {
            Module1.abu((void*) this._ptr);
        }
        private unsafe void ReleaseOnFinalize()
        {
            Module1.abu((void*) this._ptr);
        }
        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches release the same pointer through the same call; the flag only decides
            // whether the helper is used.
            if (disposing)
            {
                Module1.abu((void*) this._ptr);
            }
            else
            {
                this.ReleaseOnFinalize();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}}
