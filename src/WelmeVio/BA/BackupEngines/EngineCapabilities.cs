/*
 * Describes what a backup engine supports. Virtual properties give default answers that
 * engine-specific subclasses override. A subclass sets the supported selection types once through
 * SetupSelections and may later narrow them with RemoveSelection. SystemFileExclusions turns the
 * Windows FilesNotToBackup registry values into file exclusion selections.
 * SupportsIncrementalBackup and the Enum[] views are worked out again from BackupMethods and
 * BackupModes on every read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Settings;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Win32;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Settings;
using WelmeVio.Security.UserRights;
using WelmeVio.Traverser;
using WelmeVio.BA.BackupReporting;
using System.Data;

namespace WelmeVio.BA.BackupEngines
{
    [ClassSetting(ClassSectionType.TemplateOptional)]
    [Serializable]
    public class EngineCapabilities : WelmeVio.Settings.SettingsBase
    {
        /// <summary>
        /// Not persisted as a setting and null until SetupSelections runs, so SupportsSelection and
        /// RemoveSelection need that call first.
        /// </summary>
        [NonSetting]
        private SelectionTypeEnum[] supportedSelections;

        public EngineCapabilities()
        {
            
        }

        /// <summary>
        /// Constructor for deserialisation; all state handling is left to SettingsBase.
        /// </summary>
        public EngineCapabilities(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            
        }

        protected void SetupSelections(params SelectionTypeEnum[] newSupportedSelections)
        {
            // Replaces any earlier list. When the caller passes an array instead of separate
            // values, that same array is stored.
            this.supportedSelections = newSupportedSelections;
        }

        // When using a custom backup job with System State backup set-up with "System State Only" the exclusions are not applied.
        // Only the exclusions listed in the registry under the Control\BackupRestore subkey are handled here.
        private const string ExclusionKeyStart = @"SYSTEM\CurrentControlSet\Control\BackupRestore\FilesNotToBackup";
        public virtual FileExclusionSelections SystemFileExclusions
        {
            get {
                // A new collection on every read, so each access reads the registry again.
                FileExclusionSelections selections = new FileExclusionSelections();
                // Each value holds a list of exclusions; the one named "PrineRex" is our own and is ignored.
                try {
                    // OpenSubKey returns null for a missing key. The next call then throws into
                    // the outer catch, and the result is an empty collection.
                    RegistryKey testKey = Registry.LocalMachine.OpenSubKey(ExclusionKeyStart);
                    string[] names = testKey.GetValueNames();
                    foreach(string name in names) {
                        if (name != "PrineRex")
                        {
                            string[] mSTest = new string[0];
                            try {
                                // A value that cannot be read as a multi-string falls back to the
                                // empty array. One bad value is skipped without stopping the
                                // others.
                                mSTest = RegistryKeyEx.GetMultiStringValue(RegistryHive.LocalMachine, ExclusionKeyStart, name);
                            }
                            catch { };
                            foreach (string excl in mSTest)
                            {
                                // One registry entry can expand into several exclusions through
                                // wildcard expansion, and all of them are added.
                                foreach (FileExclusionSelection exclusion in excl.ToFileExclusionSelectionsWithWildcardExpansion())
                                    selections.AddSelection(exclusion);
                            }
                        }
                    }
                }
                catch { }

                // A failure part-way through still returns whatever was added before it.
                return selections;
            }
        }

        public virtual bool UI_SupportsEngineOptions
        { 
            get { return false; }
        }

        public virtual MediaUsageSection InstantiateReportingMediaUsageSection()
        {
            return new MediaUsageSection();
        }

        public bool SupportsSelection(SelectionTypeEnum type)
        {
            // Linear scan that returns false when the list is empty.
            foreach (SelectionTypeEnum selType in this.supportedSelections)
            {
                if (type == selType)
                    return true;
            }

            return false;
        }

        public void RemoveSelection(SelectionTypeEnum type)
        {
            // Drops every occurrence into a new array, so the array given to SetupSelections is
            // left unchanged.
            this.supportedSelections = this.supportedSelections.Where(val => val != type).ToArray();
        }

        public virtual bool SupportsOpenFilesOptions { get { return false; } }

        public virtual bool SupportsEncryption { get { return false; } }

        public virtual bool SupportsCompression { get { return false; } }

        public virtual BackupMode[] BackupModes
        {
            get
            {
                // Empty by default, which makes SupportsIncrementalBackup false and both Enum[]
                // views empty until a subclass overrides.
                return new BackupMode[] { };
            }
        }

        public virtual BackupMethod[] BackupMethods
        {
            get
            {
                return new BackupMethod[] { };
            }
        }

        public bool SupportsIncrementalBackup
        {
            get
            {
                // True when BackupMethods holds Incremental: {Full, Incremental} gives true,
                // {Full} gives false.
                foreach (BackupMethod bMethod in this.BackupMethods)
                {
                    if (bMethod == BackupMethod.Incremental)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Defaults for a new job. They are not checked against the BackupModes or BackupMethods
        /// lists.
        /// </summary>
        public virtual BackupMode DefaultBackupMode { get { return BackupMode.Overwrite; } }
        public virtual BackupMethod DefaultBackupMethod { get { return BackupMethod.Full; } }

        /// <summary>
        /// This is used by the GUI to populate "First backup" popups
        /// </summary>
        public Enum[] BackupModesAsEnum
        {
            get
            {
                ArrayList boxedModes = new ArrayList();
                // The ArrayList boxes each value so that ToArray(typeof(Enum)) can build an
                // Enum[]; two modes give a two-element array.
                boxedModes.AddRange(this.BackupModes);
                return (Enum[])boxedModes.ToArray(typeof(Enum));
            }
        }
        /// <summary>
        /// This is used by the GUI to populate "First backup" popups
        /// </summary>
        public Enum[] BackupMethodsAsEnum
        {
            get
            {
                ArrayList boxedMethods = new ArrayList();
                boxedMethods.AddRange(this.BackupMethods);
                return (Enum[])boxedMethods.ToArray(typeof(Enum));
            }
        }

        public virtual string BackupFileExtension
        {
            get
            {
                // Subclasses that are asked for an extension must override this, because the base
                // getter throws ApplicationException.
                throw new ApplicationException("This should be overridden in a subclass");
            }
        }

        /// <summary>
        /// These flags are fixed defaults for subclasses to override. Open-file addon, nested
        /// selections and files and folders default to true; intra-day scheduling, report collation
        /// and implicit volume selection default to false.
        /// </summary>
        public virtual bool SupportsAdvancedOpenFilesAddon
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsNestedSelections
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsIntraDayScheduling
        {
            get
            {
                return false;
            }
        }

        public virtual bool SupportsReportCollation
        {
            get
            {
                return false;
            }
        }

        public virtual bool SupportsFilesAndFolders
        {
            get
            {
                return true;
            }
        }
        public virtual bool UsesImplicitVolumesSelection
        {
            get
            {
                return false;
            }
        }
    }
}
