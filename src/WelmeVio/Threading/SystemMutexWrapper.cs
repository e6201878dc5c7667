/*
 * Holds a machine-wide named mutex for the lifetime of the object. The constructor derives a name,
 * opens or creates the mutex and waits to own it, and Dispose releases it. The name comes from the
 * executing assembly's GUID when no id is given, otherwise from a SHA-256 hash of the lowercased
 * id, so ids that differ only in case share one lock. As with any Mutex, Dispose must run on the
 * thread that acquired it.
 */
namespace WelmeVio.Threading
{
    using WelmeVio.Logging;

    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Security.AccessControl;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;

    public class SystemMutexWrapper : IDisposable
    {
        private readonly string _mutexId;

        /// <summary>
        /// True only when the wait succeeded or ended with an abandoned mutex; Dispose releases the
        /// mutex only in that case.
        /// </summary>
        private readonly bool _hasHandle;

        private Mutex _mutex;

        /// <summary>
        /// The lock named config; waits for it without limit unless a timeout is given.
        /// </summary>
        public SystemMutexWrapper(string config, int timeout = Timeout.Infinite)
            : this(timeout, config)
        {
        }

        public SystemMutexWrapper(int timeOutMs, string mutexId = null)
        {
            string mutexIdKey;

            // "Normalize" the mutex id so it can't exceed the 260 characters limit.
            if (string.IsNullOrWhiteSpace(mutexId))
            {
                mutexIdKey = string.Empty;

                // The simplest way to ensure global uniqueness of the mutex with consuming minimal resources
                var guidAttribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
                _mutexId = ((GuidAttribute)guidAttribute.GetValue(0)).Value;
            }
            else
            {
                mutexIdKey = mutexId;

                // Compute a 32 bytes hash using SHA256 so the mutex name can't be too long.
                using (var sha256 = SHA256.Create())
                {
                    var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(mutexId.ToLower()));
                    // Base64 of 32 bytes is 44 characters, which keeps the full name short
                    // whatever the id length.
                    _mutexId = Convert.ToBase64String(hash);
                }
            }

            var mutexName = InitMutex();

            try
            {
                // Any negative timeout is treated as an infinite wait.
                if (timeOutMs < 0)
                {
                    timeOutMs = Timeout.Infinite;
                }

                _hasHandle = _mutex.WaitOne(timeOutMs, false);

                // On timeout the exception reaches the caller, who then holds no lock.
                if (!_hasHandle)
                {
                    throw new SystemMutexWrapperException(
                        $"Timeout waiting for exclusive access to system mutex '{mutexName}', '{mutexIdKey}'");
                }

                EventLog.LogDebug(nameof(SystemMutexWrapper), $"Acquired system mutex {mutexName}; {mutexId}");
            }
            catch (AbandonedMutexException)
            {
                // The previous owner ended without releasing the mutex. The wait still grants
                // ownership, so the mutex is marked as held and released on Dispose.
                EventLog.LogDebug(nameof(SystemMutexWrapper), $"{nameof(AbandonedMutexException)} while acquiring system mutex {mutexName}");
                _hasHandle = true;
            }
        }

        public void Dispose()
        {
            if (_mutex != null)
            {
                if (_hasHandle)
                {
                    _mutex.ReleaseMutex();
                    EventLog.LogDebug(nameof(SystemMutexWrapper), $"Released system mutex {GetMutexName()}");
                }

                _mutex.Dispose();
            }
        }

        private string InitMutex()
        {
            // Granting full control to everyone lets processes running under other accounts open
            // the same mutex.
            var mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(
                new MutexAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    MutexRights.FullControl,
                    AccessControlType.Allow));

            var mutexName = GetMutexName();
            bool createdNew = false;
            _mutex = new Mutex(false, mutexName, out createdNew, mutexSecurity);

            return mutexName;
        }

        private string GetMutexName()
        {
            if (_mutexId == null)
            {
                throw new InvalidOperationException($"{nameof(_mutexId)} is null");
            }

            // The doubled braces are literal, giving Global\BANG{<id>}, and the Global\ prefix
            // makes the name shared across sessions.
            return string.Format(@"Global\BANG{{{0}}}", _mutexId);
        }
    }

    [Serializable]
    public class SystemMutexWrapperException : Exception
    {
        public SystemMutexWrapperException(string message) : base(message) { }

        /// <summary>
        /// Lets the exception be rebuilt from serialized data.
        /// </summary>
        public SystemMutexWrapperException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
