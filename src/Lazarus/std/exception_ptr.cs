/*
 * Opaque 16-byte exception pointer with static helpers that forward copy and destroy to Module1
 * routines as raw void pointers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
    internal struct exception_ptr
    {
        private long data;

        /// <summary>
        /// Arguments go target first, source second, in the same order as the forwarded call.
        /// </summary>
        [SpecialName]
        public static unsafe void CopyExceptionPointer(exception_ptr* target, exception_ptr* source)
        {
            Module1.__ExceptionPtrCopy((void*) target, (void*) source);
        }
        [SpecialName]
        public static unsafe void DestroyExceptionPointer(exception_ptr* pointer)
        {
            Module1.__ExceptionPtrDestroy((void*) pointer);
        }
    }
}
