using System;

namespace WelmeVio.IO
{
    /// <summary>
    /// Tells a DeviceChangedEventHandler which kind of device change happened.
    /// </summary>
    public class DeviceChangedEventArgs : EventArgs
    {
        private DeviceChangedEventType eventType;

        public DeviceChangedEventArgs(DeviceChangedEventType eventType)
        {
            this.eventType = eventType;
        }

        public DeviceChangedEventType EventType
        {
            get { return eventType; }
        }
    }
}
