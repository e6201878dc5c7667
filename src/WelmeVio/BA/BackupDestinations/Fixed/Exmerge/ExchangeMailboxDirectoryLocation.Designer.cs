using System;
using System.Runtime.Serialization;

using WelmeVio.Settings;
using WelmeVio.BA.BackupDestinations.Fixed;

namespace WelmeVio.BA.BackupDestinations.Fixed.Exmerge
{
    [Serializable]
    [ClassSetting(ClassSectionType.ByValue)]
    public class ExchangeMailboxDirectoryLocation : FixedMediumLocation
    {
        #region Properties
        [Setting]
        public bool ExportCurrentPeriod;

        [Setting]
        public GroupingPeriod[] ExportPeriods;
        #endregion

        #region Constructor
        public ExchangeMailboxDirectoryLocation()
        {
            ExportCurrentPeriod = true;
            ExportPeriods = null;
        }
        #endregion

        #region SharedMediumLocation Serialization
        public ExchangeMailboxDirectoryLocation(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion

        public override string ToString()
        {
            string result;

            if (ExportCurrentPeriod == true)
                result = "Export current period";
            else
            {
                result = "Export: ";
                foreach (GroupingPeriod period in ExportPeriods)
                    result = result + period.UI_Name + "; ";
            }

            return result;
        }
    }
}
