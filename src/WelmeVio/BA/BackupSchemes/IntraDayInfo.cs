using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes
{
    /// <summary>
    /// Where a run stands within its backup day: the first, the last, or a manual run.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public class IntraDayInfo : SettingsBase
    {
        [Setting]
        public bool IsFirstForDay;

        [Setting]
        public bool IsLastForDay;

        [Setting]
        public bool IsManualRun;

        public IntraDayInfo()
            : base()
        {
        }

        public IntraDayInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
