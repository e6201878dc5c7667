/*
 * Signals that no unused drive letter is left; it carries no data.
 */
using System;

namespace WelmeVio.VSSInterop
{
    [Serializable]
    public class NoFreeDriveLettersException : Exception
    {
        // Public constructor
        public NoFreeDriveLettersException() { }
    }
}
