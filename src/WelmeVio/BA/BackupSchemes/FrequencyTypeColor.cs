using System.Drawing;

namespace WelmeVio.BA.BackupSchemes
{
    /// <summary>
    /// The colour each backup frequency is drawn in (pools, legends, schedule editors), the same
    /// colours the custom scheme sections use.
    /// </summary>
    public static class FrequencyTypeColor
    {
        public static readonly Color Daily = Color.FromArgb(255, 255, 213);
        public static readonly Color Weekly = Color.FromArgb(255, 224, 192);
        public static readonly Color WeeklySet = Color.FromArgb(255, 200, 160);
        public static readonly Color Monthly = Color.FromArgb(200, 255, 200);
        public static readonly Color Quarterly = Color.FromArgb(213, 213, 255);
        public static readonly Color Yearly = Color.FromArgb(255, 217, 255);

        /// <summary>
        /// The colour of a frequency; the frequencies without a pool colour (one-off, continuous)
        /// are drawn plain.
        /// </summary>
        public static Color GetColor(FrequencyType frequencyType)
        {
            switch (frequencyType)
            {
                case FrequencyType.Daily:
                case FrequencyType.DailySet:
                    return Daily;
                case FrequencyType.Weekly:
                case FrequencyType.Fortnightly:
                    return Weekly;
                case FrequencyType.WeeklySet:
                    return WeeklySet;
                case FrequencyType.Monthly:
                    return Monthly;
                case FrequencyType.Quarterly:
                    return Quarterly;
                case FrequencyType.Yearly:
                    return Yearly;
                default:
                    return SystemColors.Control;
            }
        }
    }
}
