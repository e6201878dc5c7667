/*
 * Defines a serializable daily disk-imaging scheme whose chain count, chain length,
 * reverse-incremental flag and minimum kept backups are all stored in one LazarusSchemeSettings
 * object. A new instance gets that object in its constructor. A deserialized one gets a new object
 * in OnDeserialization only when none was restored. The setting UI is the base UI passed through
 * LazarusSchemeHelper.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupSchemes.Portable.Disk;

namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
    [Serializable]
    [ClassSetting(ClassSectionType.Full)]
    public class CustomDailySchemeForLazarus : DiskImagingCustomDailyScheme, ILazarusSchemeSettings, ISchemeWithBackupChains, ISchemeWithReverseIncremental, ISchemeWithBackupChainsOfAdjustableHistory
    {
        public CustomDailySchemeForLazarus(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            // Passing false always replaces the field, so a newly built scheme starts from default
            // settings values.
            Initialize(false);
        }

        public CustomDailySchemeForLazarus(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        // Called after OnDeserialization() on the parent
        public override void OnDeserialization(Object sender)
        {
            base.OnDeserialization(sender);

            // Passing true makes Initialize fill the field only when it is still null after the
            // base restore.
            Initialize(true);
        }

        public override bool AllowCustomizeSchemeDetails
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Backing store for the four interface properties below, which read and write straight
        /// through with no checks of their own; while this is null, any of them throws
        /// NullReferenceException.
        /// </summary>
        [SettingAttribute] LazarusSchemeSettings _lazarusSchemeSettings;

        #region Lazarus setting UI

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            // The base controls are built first and then handed to LazarusSchemeHelper with this
            // scheme; the helper's result is what is shown.
            return LazarusSchemeHelper.UI_GetDestinationControls(this, base.UI_GetDestinationControls(backupDestination));
        }

        public override SettingContainer UI_GetWizardControl()
        {
            return LazarusSchemeHelper.UI_GetWizardControl(this, base.UI_GetWizardControl());
        }

        #endregion


        #region private methods

        /// <summary>
        /// A newly built scheme, or one stored without settings, gets fresh settings; replacing
        /// stored ones while deserializing would discard the saved chain and history values.
        /// </summary>
        private void Initialize(bool deserializing)
        {
            // Example: construction passes false, so the test is true and a new object is made; a
            // restore passes true and keeps a non-null field.
            if (!deserializing || _lazarusSchemeSettings == null)
            {
                _lazarusSchemeSettings = new LazarusSchemeSettings();
            }
        }

        #endregion

		#region ISchemeWithBackupChains Members

		public int MaxNumberOfChains
		{
			get
			{
				return _lazarusSchemeSettings.MaxNumberOfChains;
			}
			set
			{
				_lazarusSchemeSettings.MaxNumberOfChains = value;
			}
		}
       
		public int MaxChainLength
		{
			get
			{
				return _lazarusSchemeSettings.MaxChainLength;
			}
			set
			{
				_lazarusSchemeSettings.MaxChainLength = value;
			}
		}

		#endregion

		#region ISchemeWithReverseIncremental Members

		public bool ReverseIncremental
		{
			get
			{
				return _lazarusSchemeSettings.ReverseIncremental;
			}
			set
			{
				_lazarusSchemeSettings.ReverseIncremental = value;
			}
		}

		#endregion

		#region ISchemeWithBackupChainsOfAdjustableHistory Members

		public int BackupsToKeepAtLeast
		{
			get
			{
				return _lazarusSchemeSettings.BackupsToKeepAtLeast;
			}
			set
			{
				_lazarusSchemeSettings.BackupsToKeepAtLeast = value;
			}
		}
		
		#endregion
	}
}
