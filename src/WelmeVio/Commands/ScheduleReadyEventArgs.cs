/*
 * Event data that a handler fills in to say whether a schedule may run now; IsReady starts false.
 */
using System;

namespace WelmeVio.Commands
{

    public delegate void ScheduleReadyEventHandler(object sender, ScheduleReadyEventArgs args);
    
    /// <summary>
    /// Summary description for ScheduleReadyEventArgs.
    /// </summary>
    [Serializable]
    public class ScheduleReadyEventArgs : EventArgs
    {
        private bool isReady;
        public bool IsReady { get { return this.isReady; } set { this.isReady = value; } }
    }
}
