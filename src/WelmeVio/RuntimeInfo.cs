/*
 * Holds a settable process-wide multi-site flag and declares a serializable GUID ref-count manager
 * with a single-only class setting.
 */
using System;
using WelmeVio.RefCountManager;
using WelmeVio.Settings;

namespace WelmeVio
{
    public static class RuntimeInfo
    {
        /// <summary>
        /// Static, so one value is shared by every caller in the app domain.
        /// </summary>
        public static bool IsMultiSite
        {
            get; set;
        }
    }

    [Serializable, ClassSetting(ClassSectionType.SingleOnly)]
    public class SnapshotsRefCountManager : GuidRefCountManager<SnapshotsRefCountManager>
    {
        public SnapshotsRefCountManager()
        {

        }

        public SnapshotsRefCountManager(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
