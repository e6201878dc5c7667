using System;

namespace WelmeVio.Ransomware.Common.Enums
{
    /// <summary>
    /// Ratings run from 0 to 3 in rising order of threat, so the highest of several results is
    /// their maximum.
    /// </summary>
    public enum ThreatRating
    {
        NoThreat = 0,
        ScanIncomplete = 1,
        SuspectedThreat = 2,
        ConfirmedThreat = 3
    }
}
