/*
 * Holds a machine-wide list of VSS provider GUIDs to be treated as conflicting, persisted as a
 * comma-separated string through the SettingsBase load/save machinery. Instance creates the single
 * object lazily. Its constructor writes a settings file when none exists; otherwise it loads the
 * file and parses the string into the GUID array that IsConflicting searches. SaveSettings
 * rebuilds the string from the array before the base class writes it, so the array is what counts
 * in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;

using WelmeVio.Functional;
using WelmeVio.Settings;

namespace WelmeVio.VSSInterop
{
    /// <summary>
    /// General settings for a VSS snapshot provider (mostly related to 'bad hyper-v' elimination)
    /// </summary>
    [Serializable]
    [ClassSetting( ClassSectionType.GlobalMachine )]
    public class CustomProviders : SettingsBase
    {
        #region Singleton implementation

        private static CustomProviders instance;

        #endregion

        [Setting]
        private string conflictingProviderGuidsCSV_SAMPLE_ONLY = Guid.NewGuid().ToString() + "," + Guid.NewGuid().ToString();

        /// <summary>
        /// Parsed form of conflictingProviderGuidsCSV, kept out of both serialization and the
        /// settings store and rebuilt in the constructor.
        /// </summary>
        [NonSerialized]
        [NonSettingAttribute]
        private Guid[] conflictingProviderGuids = new Guid[] { };
        public Guid[] ConflictingProviderGuids { get { return conflictingProviderGuids; } }
        public bool IsConflicting( Guid guid ) { return new List<Guid>( ConflictingProviderGuids ).Contains( guid ); }

        [Setting]
        private string conflictingProviderGuidsCSV;

        public static CustomProviders Instance
        {
            get
            {
                if ( instance == null )
                    instance = new CustomProviders();
                return instance;
            }
        }


        private CustomProviders()
        {
            conflictingProviderGuids = new Guid[] { };
            // With no settings file yet, it saves one with an empty list and returns, leaving the
            // list empty.
            if ( !File.Exists( GetFileName( GetType(), FieldSetType.Instance ) ) )
            {
                SaveSettings(); // export as a reference sample
                return;
            }

            // load previously saved settings
            LoadSettings();
            if ( !string.IsNullOrEmpty( conflictingProviderGuidsCSV ) )
            {
                Guid notused;
                // Keeps only the comma-separated entries that Guid.TryParse accepts, so
                // "x,,{guid}" yields one GUID; malformed or empty entries are skipped instead of
                // throwing.
                conflictingProviderGuids = new List<string>( conflictingProviderGuidsCSV.Split( ',' ) ).FindAll( s => Guid.TryParse( s, out notused ) ).ConvertAll( s => new Guid( s ) ).ToArray();
            }
        }


        public override void SaveSettings()
        {
            conflictingProviderGuidsCSV = string.Join( ",", new List<Guid>( conflictingProviderGuids ).ConvertAll( g => g.ToString() ).ToArray() );
            base.SaveSettings();
        }


        // serialization
        public CustomProviders( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
            : base( info, context )
        {
        }
    }
}
