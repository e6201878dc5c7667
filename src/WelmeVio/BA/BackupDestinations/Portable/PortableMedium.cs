using System;
using System.Collections;
using System.Runtime.Serialization;
using WelmeVio.Collections;
using WelmeVio.DB;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations.Portable
{
    /// <summary>
    /// A label is a name given by the user to the destinations, like dvd/tapes.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Storage)]
    [SettingContext("Variable for Media label, used in the Insert Variable popup for portable destinations, like DVD", "JS_scripts_var.jpg")]
    public class PortableMedium : GenericMedium
    {
        #region Static settings

        /// <summary>
        /// String representation of object.
        /// </summary>
        [SettingContext("do not translate")]
        [IgnoreLocalizedSetting, LocalizedSettingVerification( 7 )]
        public static string dsToString = "{0}: label {1}, id {2}, is archive {3}, is offsite {4}, is onsite{5}, is writeonce {6}";

        /// <summary>
        /// The media label variable name.
        /// </summary>
        [StaticSetting]
        public static string nMediaLabel = "MEDIA_LABEL";

        /// <summary>
        /// The media label description.
        /// </summary>
        [LocalizedSetting]
        static string dMediaLabel = "Media label";

        /// <summary>
        /// The media label example.
        /// </summary>
        [LocalizedSetting]
        static string sMediaLabel = "Monday";
        #endregion
        #region Private variables

        /// <summary>
        /// The media label as typed by the user.
        /// </summary>
        [Setting] // NOTE: setting attribute requires for PropertyBinding to work in WPF controls for SettingContainers as they use GetSetting()/SetSetting() methods
        string label;

        /// <summary>
        /// The identifier of this medium.
        /// </summary>
        [Setting] // NOTE: setting attribute requires for PropertyBinding to work in WPF controls for SettingContainers as they use GetSetting()/SetSetting() methods
        private MediumId mediumId;

        /// <summary>
        /// Indicates whether this medium is an archive. Used when medium rotation is turned off
        /// to indicate which homecoming tape is to be used at each new scheme.
        /// </summary>
        [Setting]
        public bool IsArchive;
        /// <summary>
        /// Indicates if this medium is offsite.
        /// </summary>
        [Setting]
        public bool IsOffsite;
        /// <summary>
        /// Indicates if this medium is onsite.
        /// </summary>
        [Setting]
        public bool IsOnsite;
        /// <summary>
        /// Indicates if this medium is write-once.
        /// </summary>
        [Setting]
        public bool IsWriteOnce;
        #endregion

        protected PortableMedium()
            : base(true)
        {
        }

        public PortableMedium(string label)
        {
            // A new medium starts with an empty id, so IsPrepared is false until Prepare assigns
            // one.
            this.label = label;
            this.mediumId = MediumId.EmptyId();
        }

        public PortableMedium(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        #region Public properties

        public string Label
        {
            get { return RequestTranslate( label, new string[] { nMediaLabel } ); }
            set { this.label = value; }
        }

        public MediumId MediumId
        {
            get { return this.mediumId; }
            // Copies the value into the existing MediumId object rather than replacing the
            // reference, so code holding the old reference sees the new id.
            set { this.mediumId.CopyId( value ); }
        }

        public bool IsPrepared
        {
            get { return !this.mediumId.IsEmpty(); }
        }
        #endregion

        public override string ToString()
        {
            return string.Format( dsToString, this.GetType().Name, label, this.mediumId.ToString(), 
                                  IsArchive.ToString(), IsOffsite.ToString(), IsOnsite.ToString(), IsWriteOnce.ToString() );
        }

        public override bool IsPortable
        {
            get
            {
                return true;
            }
        }

        #region IReplaceableVariableProvider implementation

        ReplaceableVariable OnLabelChanged()
        {
            // The execution dictionary instance shows the sample label, while real media show
            // their translated label.
            return OnExecutionDictionaryChanged(new ReplaceableVariable(nMediaLabel, dMediaLabel, isExecutionDictionaryInstance ? sMediaLabel : Label));
        }

        public override ReplaceableVariable[] GetReplaceableVariables()
        {
            ArrayList rpvrs = new ArrayList();
            rpvrs.Add(OnLabelChanged());
            // The label variable comes first, ahead of the variables from the base class.
            rpvrs.AddRange(base.GetReplaceableVariables());
            return (ReplaceableVariable[])rpvrs.ToArray(typeof(ReplaceableVariable));
        }

        #endregion IReplaceableVariableProvider implementation

        public static PortableMedium CreateExecutionDictionaryInstance()
        {
            // Uses the protected constructor, which passes true to the base and sets no label or
            // id.
            return new PortableMedium();
        }
    }
}
