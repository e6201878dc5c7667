// Stand-in for the Mabry.Net base types that the mail clients' debug output uses.
using System;

namespace Mabry.Net
{
    public enum DebugModes
    {
        None,
        /// <summary>
        /// Both the lines sent and the lines received are reported through Debug.
        /// </summary>
        Bidirectional
    }

    public class DebugEventArgs : EventArgs
    {
        public DebugEventArgs(string debugMessage)
        {
            DebugMessage = debugMessage;
        }

        public string DebugMessage { get; private set; }
    }
}
