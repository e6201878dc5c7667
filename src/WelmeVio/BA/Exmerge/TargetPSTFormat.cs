/*
 * PST file formats, each naming ANSI or Unicode and which MAPI writes the file; the ANSI
 * descriptions carry the 2GB limit.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.Exmerge
{
    public enum TargetPSTFormat
    {
        [Description("Create ANSI PST files using Exchange MAPI as recommended by Microsoft (2GB limit)")]
        ExchangeANSI,
        [Description("Create Unicode PST files using Outlook MAPI (no file size limit)")]
        OutlookUnicode,
        [Description("Create ANSI PST files using Outlook MAPI (2GB limit, not recommended)")]
        OutlookANSI,
    }
}
