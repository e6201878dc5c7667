using System;
using System.Linq;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations.Fixed.Exmerge
{
    [Serializable]
    [ClassSetting(ClassSectionType.ByValue)]
    [SettingContext("Group selection strings, used when performing a \"Run now\" for an exmerge job. One of these formats is used depending on which grouping method has been selected - none/yearly/quarterly/monthly", "Exch_run_grouping.jpg")]
    public class GroupingPeriod : SettingsBase
    {
        [SettingContext("used with GroupingMethod.None", "Exch_run_grouping.jpg")]
        [LocalizedSetting]
        static string lsAllTime = "All time";

        [SettingContext("used with GroupingMethod.Quarterly, eg. January - March 2007", "Exch_run_grouping.jpg")]
        [LocalizedSetting]
        [LocalizedSettingVerification(3)]
        static string lsQuarterYear = "{0} - {1} {2}";

        [SettingContext("used with GroupingMethod.Monthly, eg. January 2007", "Exch_run_grouping.jpg")]
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsMonthYear = "{0} {1}";

        [SettingContext("used with GroupingMethod.Yearly, eg. 2007", "Exch_run_grouping.jpg")]
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string lsYear = "{0}";

        [Setting]
        private GroupingMethod groupingMethod;

        [Setting]
        private DateTime currentDateTime;

        public GroupingPeriod() : this(GroupingMethod.Quarterly, DateTimeEx.Now)
        { }

        public GroupingPeriod(GroupingMethod groupingMethod) : this(groupingMethod, DateTimeEx.Now)
        { }

        public GroupingPeriod(GroupingMethod groupingMethod, DateTime currentDateTime)
        {
            this.groupingMethod = groupingMethod;
            this.currentDateTime = currentDateTime;
        }

        #region SharedMediumLocation Serialization
        public GroupingPeriod(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion


        public DateTime CurrentDateTime
        {
            get { return currentDateTime; }
            set { currentDateTime = value; }
        }

        public GroupingMethod GroupingMethod
        {
            get { return groupingMethod; }
            set { groupingMethod = value; }
        }

        public GroupingPeriod Clone()
        {
            return new GroupingPeriod(groupingMethod, currentDateTime);
        }

        public string UI_Name
        {
            get { return this.ToString(); }
        }

        public string Subdirectory
        {
            get
            {
                switch (groupingMethod)
                {
                    case GroupingMethod.Monthly:
                        return string.Format("{0:0000}-{1:00}", currentDateTime.Year, currentDateTime.Month);

                    case GroupingMethod.Quarterly:
                        return string.Format("{0}-Q{1}", currentDateTime.Year, GetQuarter());

                    case GroupingMethod.Yearly:
                        return string.Format("{0}", currentDateTime.Year);

                    default:
                        return string.Empty;
                }
            }
        }

        private int GetQuarter()
        {
            return 1 + (currentDateTime.Month - 1) / 3;
        }

        private int NumberOfMonths()
        {
            switch (groupingMethod)
            {
                case GroupingMethod.Monthly:
                    return 1;

                case GroupingMethod.Quarterly:
                    return 3;

                case GroupingMethod.Yearly:
                    return 12;

                default:
                    return 0;
            }
        }

        public void MoveForwardOnePeriod()
        {
            currentDateTime = currentDateTime.AddMonths(NumberOfMonths());
        }

        public void MoveBackwardOnePeriod()
        {
            currentDateTime = currentDateTime.AddMonths(- NumberOfMonths());
        }

        public DateTime GetStartOfPeriod()
        {
            int startMonth;

            if (groupingMethod == GroupingMethod.None)
                return DateTime.MinValue;

            switch (groupingMethod)
            {
                case GroupingMethod.Quarterly:
                    startMonth = ((currentDateTime.Month - 1) / 3) * 3 + 1;
                    break;

                case GroupingMethod.Monthly:
                    startMonth = currentDateTime.Month;
                    break;

                case GroupingMethod.Yearly:
                    startMonth = 1;
                    break;

                default:
                    startMonth = 1;
                    break;
            }

            return new DateTime(currentDateTime.Year, startMonth, 1);
        }

        public DateTime GetEndOfPeriod()
        {
            if (groupingMethod == GroupingMethod.None)
                return DateTime.MaxValue;
            else
                return GetStartOfPeriod().AddMonths(NumberOfMonths());
        }

        public bool IsDateInPeriod(DateTime testDate)
        {
            return ((testDate >= GetStartOfPeriod()) && (testDate < GetEndOfPeriod()));
        }

        public static GroupingPeriod Parse(string subdirectory)
        {
            int year, month;

            if (string.IsNullOrEmpty(subdirectory))
                return new GroupingPeriod(GroupingMethod.None);
            else if (subdirectory.Contains("-") == false)
            {
                if (int.TryParse(subdirectory, out year) && ((year > 1900) && (year < 2999)))
                    return new GroupingPeriod(GroupingMethod.Yearly, new DateTime(year, 2, 1));
                else
                    return null;
            }
            else
            {
                string[] yearAndMonth = subdirectory.Split('-');
                int quarter;

                if (subdirectory.Contains("Q"))
                {
                    if (int.TryParse(yearAndMonth[0], out year) && ((year > 1900) && (year < 2999))
                    && int.TryParse(yearAndMonth[1].Trim('Q'), out quarter) && ((quarter >= 1) && (quarter <= 4)))
                        return new GroupingPeriod(GroupingMethod.Quarterly, new DateTime(year, (quarter - 1) * 3 + 2, 1));
                    else
                        return null;
                }
                else
                {
                    if (int.TryParse(yearAndMonth[0], out year) && ((year > 1900) && (year < 2999))
                     && int.TryParse(yearAndMonth[1], out month) && ((month >= 1) && (month <= 12)))
                        return new GroupingPeriod(GroupingMethod.Monthly, new DateTime(year, month, 1));
                    else
                        return null;
                }
            }
        }

        public override string ToString()
        {
            switch (groupingMethod)
            {
                case GroupingMethod.None:
                    return lsAllTime;

                case GroupingMethod.Monthly:
                    return string.Format(lsMonthYear, MonthsOfYear.Long.Get(currentDateTime.Month - 1), currentDateTime.Year);

                case GroupingMethod.Quarterly:
                    return string.Format(lsQuarterYear, MonthsOfYear.Long.Get((GetQuarter() - 1) * 3), MonthsOfYear.Long.Get(2 + (GetQuarter() - 1) * 3), currentDateTime.Year);

                case GroupingMethod.Yearly:
                    return string.Format(lsYear, currentDateTime.Year);

                default:
                    return string.Empty;
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is GroupingPeriod))
                return false;

            return this.ToString().Equals(obj.ToString());
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        public static bool operator ==(GroupingMethod a, GroupingPeriod b)
        {
            return !ReferenceEquals(b, null) && a == b.groupingMethod;
        }

        public static bool operator !=(GroupingMethod a, GroupingPeriod b)
        {
            return !(a == b);
        }
    }
}
