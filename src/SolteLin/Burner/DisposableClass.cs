/*
 * A base for disposable objects: Dispose runs two overridable hooks, managed cleanup first and
 * then general release, and records that disposal happened so derived classes can check it.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable 169

namespace SolteLin.Burner
{
    internal class DisposableClass : MarshalByRefObject, IDisposable //    базовый класс, для всех классов, которые юзают динамическую память
    {
        #region Data Area

        bool _disposed;

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Only a true argument does any work; with false nothing is released and the disposed flag
        /// stays unset.
        /// </summary>
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseManaged();
                Release();
                _disposed = true;
            }
        }
        /// <summary>
        /// Subclasses may override this; it passes true so both hooks run, then asks the runtime to
        /// skip finalization.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Properties
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool IsDisposed()
        {
            return _disposed;
        }

        #endregion

        #region Methods

        protected DisposableClass()
        {
            _disposed = false;
        }

        protected virtual void ReleaseManaged()
        {
        }

        protected virtual void Release()
        {
        }

        protected void SuppressAndFinalize()
        {
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
