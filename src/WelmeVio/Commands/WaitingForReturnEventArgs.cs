/*
 * Serializable event data that carries no values of its own.
 */
using System;

namespace WelmeVio.Commands
{
    [Serializable]
    public class WaitingForReturnEventArgs : EventArgs
    {
        public WaitingForReturnEventArgs()
        {
        }
    }
}
