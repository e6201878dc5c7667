/*
 * Lists how messages are split into pst files for an exmerge destination, from one file for all
 * (None, value 0) to one per month, quarter or year; each choice carries localized display text.
 */
using System;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations.Fixed.Exmerge
{
    [LocalizedSetting]
    [SettingContext("Grouping options, used when setting up an exmerge destination", "Exch_dirset.jpg")]
    public enum GroupingMethod
    {
        [Description("Single pst file for all messages")]
        None,
        [Description("Separate pst file for each month - allows monthly archiving")]
        Monthly,
        [Description("Separate pst file for each quarter - allows quarterly archiving")]
        Quarterly,
        [Description("Separate pst file for each year - allows yearly archiving")]
        Yearly,
    }
}
