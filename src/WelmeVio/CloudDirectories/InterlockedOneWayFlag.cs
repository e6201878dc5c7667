using System.Threading;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// A flag shared between threads that can only go from false to true: once set, it stays set.
    /// </summary>
    internal class InterlockedOneWayFlag
    {
        private int _value;

        public bool Value
        {
            get { return Volatile.Read(ref _value) != 0; }
            set
            {
                // Setting false is ignored; the flag never goes back.
                if (value)
                {
                    Interlocked.Exchange(ref _value, 1);
                }
            }
        }

        /// <summary>
        /// Sets the flag and returns true only for the caller that set it first.
        /// </summary>
        public bool TrySet()
        {
            return Interlocked.CompareExchange(ref _value, 1, 0) == 0;
        }
    }
}
