/*
 * Extends the High-Rely destination with an optional local backup cache and a single backup
 * scheme. Both creation paths end in this class's Init: the normal constructor calls it directly,
 * and deserialization reaches it through OnDeserialization after the base restore. Init hides the
 * base Init. It first runs the base version, which rebuilds the drive mappings, then supplies a
 * missing cache and a missing actions object.
 */
namespace WelmeVio.BA.BackupDestinations.Portable
{
    using System;
    using Settings;
    using WelmeVio.BA.BackupSchemes;
    using WelmeVio.BA.BackupSchemes.Portable.HighRely;
    using System.Runtime.Serialization;
    using WelmeVio.BA.BackupEngines;

    /// <summary> Used for backup engines that can print output to a file</summary>
    [Serializable]
    [ClassSetting(ClassSectionType.CurrentAndStatic)]
    public class HighRelySystemForFile : HighRelySystem, ILocalBackupCache
    {
        /// <summary> True if the system has a local cache </summary>
        [Setting]
        private bool hasLocalCache;

        /// <summary> The backup cache </summary>
        [Setting]
        private BackupCache localCache;

        /// <summary> Ctor </summary>
        /// <param name="engineCapabilities">Engine capabilities</param>
        /// <param name="howToTestOptions">How to test options</param>
        public HighRelySystemForFile(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions) : base(engineCapabilities, howToTestOptions)
        {
            // The base constructor has already run HighRelySystem.Init. This call runs it again
            // through base.Init and then sets up the cache and the actions.
            Init();
        }

        ///<inheritdoc />
        public HighRelySystemForFile(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }


        static HighRelySystemForFile()
        {
            StaticSettings.Load(typeof(HighRelySystemForFile));
        }

        ///<inheritdoc />
        public override void OnDeserialization(object sender)
        {
            // The base call restores the drive lists and mappings before this class fills in its
            // own defaults.
            base.OnDeserialization(sender);

            this.Init();
        }

        ///<inheritdoc />
        private new void Init()
        {
            base.Init();
            // When no cache was stored, an empty one is created and flagged as unused, so
            // LocalCache is non-null after Init. A stored cache keeps its saved flag.
            if (localCache == null)
            {
                localCache = new BackupCache();
                hasLocalCache = false;
            }

            // Actions are created only when absent, so an existing actions object is kept.
            if (myActions == null)
            {
                myActions = new CActions(this);
            }
        }

        ///<inheritdoc />
        public override BackupScheme[] GetBackupSchemes()
        {
            // Each call builds a new scheme instance bound to this destination.
            return new BackupScheme[] { new HighRelyNWeekDaily(this, engineCapabilities) };
        }

        ///<inheritdoc />
        public bool HasLocalCache
        {
            get { return hasLocalCache; }
            set { hasLocalCache = value; }
        }

        ///<inheritdoc />
        public BackupCache LocalCache
        {
            get { return localCache; }
            set { localCache = value; }
        }

        ///<inheritdoc />
        public bool MustHaveLocalCache
        {
            // The cache is optional for this destination.
            get { return false; }
        }

        /// <summary> Default actions class </summary>
        [Serializable]
        protected new class CActions : HighRelySystem.CActions
        {
            /// <summary>
            /// Holds the destination typed as the derived class; this class adds no overrides to
            /// the base support flags.
            /// </summary>
            private HighRelySystemForFile dest;
            public CActions(HighRelySystemForFile dest)
                : base(dest)
            {
                this.dest = dest;
            }
        }
    }
}
