/*
 * Copies a managed string into unmanaged memory as null-terminated UTF-16 and stores the buffer's
 * address in the caller's char* slot. The buffer lives until Dispose frees it with FreeHGlobal, so
 * the caller's pointer is invalid after that.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr { namespace interop {
    
    class UnicodeStringHolder : context_node_base, IDisposable
    {
        private IntPtr _ip;

        private unsafe void FreeString()
        {
            if (this._ip != (IntPtr) 0)
            {
                Marshal.FreeHGlobal(this._ip);
            }
        }
        /// <summary>
        /// For a null string, StringToHGlobalUni returns zero, so the slot receives a null pointer
        /// and FreeString later skips the free.
        /// </summary>
        public unsafe UnicodeStringHolder(char** _to_object, string _from_object)
        {
            this._ip = Marshal.StringToHGlobalUni(_from_object);
            _to_object[0] = (char*) this._ip.ToPointer();
        }

        private void ReleaseOnDispose()
        {
            this.FreeString();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.FreeString();
            }
            else
            {
                this.FreeString();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}}
