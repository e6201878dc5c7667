/*
 * Serializable settings object holding a build's percent complete and stage text, which Progress
 * updates before attaching the object to an activity as its Detail.
 */
using System;
using WelmeVio.Settings;
using WelmeVio.Activities;
using System.Resources;
using System.Runtime.Serialization;

namespace WelmeVio.RecoverAssist
{
    [Serializable()]
    [ClassSetting(ClassSectionType.HiddenPay)]
    [ActivityDetailDisplay("WelmeVio.BA.WinImage.Controls.RecoverAssistBuilderStatusDetail, WelmeVio.BA.WinImage")]
    public class RecoverAssistBuilderStatus : SettingsBase
    {
        [Setting]
        private int percentComplete = 0;
        [Setting]
        private String stage;

        public RecoverAssistBuilderStatus()
            : base()
        {
        }

        /// <summary>
        /// Deserialization constructor; it only forwards info and context to SettingsBase.
        /// </summary>
        public RecoverAssistBuilderStatus(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #region Properties
        public int PercentComplete
        {
            get
            {
                return percentComplete;
            }
        }
        public String Stage
        {
            get
            {
                return stage;
            }
        }
        /// <summary>
        /// Both fields are updated before this object is assigned to a.Detail, so the activity sees
        /// the new values; percent is stored without a range check.
        /// </summary>
        public void Progress(Activity a, int percent, String stage)
        {
            percentComplete = percent;
            this.stage = stage;
            a.Detail = this;
        }
        #endregion
    }
}
