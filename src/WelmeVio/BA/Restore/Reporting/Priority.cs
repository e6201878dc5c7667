/*
 * Ranks reported items at three levels, declared as High, CauseMinor, Low, so their values run 0
 * to 2.
 */
using System.Security.Principal;
using WelmeVio.BA.Core;
using WelmeVio.BA.Restore.RestoreObjects;
using WelmeVio.Core;
using WelmeVio.FileCatalogue;
using WelmeVio.Restore;

namespace WelmeVio.BA.Restore.Reporting
{
    public enum Priority
    {
        High,
        CauseMinor,
        Low
    }
}
