/*
 * Authorizes EBS TCP remoting connections as a lazily created singleton whose values come from the
 * settings framework. Static settings are loaded once by the static constructor. ReloadSettings
 * re-reads the instance settings, which is how the add-in proxy makes register, deregister and
 * lock-down changes take effect in this process.
 */
using System;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.BA.EBS
{
    [Serializable]
    [ClassSetting(ClassSectionType.Overwrite)]
    public class EBSRemotingAuthorizer : TcpRemotingAuthorizer
    {
        [NonSetting]
        protected static EBSRemotingAuthorizer instance;

        public static EBSRemotingAuthorizer Instance
        {
            get
            {
                if (instance == null)
                {
                    // Passing true makes the base load the persisted settings while constructing.
                    instance = new EBSRemotingAuthorizer(true);
                }
                return instance;
            }
        }

        /// <summary>
        /// Hands the current singleton to the base; if Instance has not been read yet, that value
        /// is still null.
        /// </summary>
        public EBSRemotingAuthorizer() : base(instance) { }

        protected EBSRemotingAuthorizer(bool loadSettings)
            : base(loadSettings)
        {
        }

        public EBSRemotingAuthorizer(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Runs once per type, before the first instance or static member is used.
        /// </summary>
        static EBSRemotingAuthorizer()
        {
            StaticSettings.Load(typeof(EBSRemotingAuthorizer));
        }

        public void ReloadSettings()
        {
            LoadSettings();
        }
    }
}
