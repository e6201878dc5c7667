/*
 * Adds Lazarus retention settings to the imaging daily rotating-full scheme through a
 * LazarusSchemeSettings field. A fresh instance always starts with default settings. A
 * deserialized one keeps its stored settings and gets defaults only when the stored data held
 * none. The four ILazarusSchemeSettings properties forward to that field. The destination and
 * wizard UI calls build the base controls and pass them with this scheme to LazarusSchemeHelper,
 * which returns the result.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes.Portable.Disk;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.IO;

namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
    [Serializable]
    [ClassSetting(ClassSectionType.Inline)]
    public class DailyRotatingFullForLazarus : DailyRotatingFullForImaging, ILazarusSchemeSettings
    {
        /// <summary>
        /// Created by the normal constructor. After deserialization it comes from the stored
        /// data, or gets the defaults when the stored data holds none.
        /// </summary>
        [Setting] private LazarusSchemeSettings _lazarusSchemeSettings;

        public DailyRotatingFullForLazarus(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            // Always creates default settings, since nothing has been stored yet for a new scheme.
            Initialize(false);
        }

        /// <summary>
        /// Nothing is done with the settings here. The null check happens later in
        /// OnDeserialization, after the serialized data has been read.
        /// </summary>
        public DailyRotatingFullForLazarus(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {

        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            // Passing true keeps settings restored from storage. Only a null field is filled with
            // defaults.
            Initialize(true);
        }

        public override bool AllowCustomizeSchemeDetails
        {
            get
            {
                return true;
            }
        }

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            // The base destination controls are created first, then passed with this scheme to the
            // helper, whose array is returned.
            return LazarusSchemeHelper.UI_GetDestinationControls(this, base.UI_GetDestinationControls(backupDestination));
        }

        public override SettingContainer UI_GetWizardControl()
        {
            return LazarusSchemeHelper.UI_GetWizardControl(this, base.UI_GetWizardControl());
        }

        /// <summary>
        /// A fresh scheme, or one stored without settings, gets default settings. On deserialization,
        /// replacing stored settings would discard the saved retention values.
        /// </summary>
        private void Initialize(bool deserializing)
        {
            // Example: a new scheme (false) always gets defaults. A stored scheme with settings
            // keeps them. A stored scheme whose settings came back null gets defaults.
            if (!deserializing || _lazarusSchemeSettings == null)
            {
                _lazarusSchemeSettings = new LazarusSchemeSettings();
            };
        }

        #region implements ILazarusSchemeSettings

        /// <summary>
        /// Each property dereferences _lazarusSchemeSettings directly, so it needs Initialize to
        /// have run first.
        /// </summary>
        public int MaxNumberOfChains
        {
            get { return _lazarusSchemeSettings.MaxNumberOfChains; }
            set { _lazarusSchemeSettings.MaxNumberOfChains = value; }
        }

        public int MaxChainLength
        {
            get { return _lazarusSchemeSettings.MaxChainLength; }
            set { _lazarusSchemeSettings.MaxChainLength = value; }
        }

        public bool ReverseIncremental
        {
            get { return _lazarusSchemeSettings.ReverseIncremental; }
            set { _lazarusSchemeSettings.ReverseIncremental = value; }
        }

        public int BackupsToKeepAtLeast
        {
            get { return _lazarusSchemeSettings.BackupsToKeepAtLeast; }
            set { _lazarusSchemeSettings.BackupsToKeepAtLeast = value; }
        }

        #endregion
    }
}
