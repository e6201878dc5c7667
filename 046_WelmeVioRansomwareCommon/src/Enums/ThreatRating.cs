using System;

namespace WelmeVio.Ransomware.Common.Enums
{
    /// <summary>
    /// Ratings are bit flags and can be combined. Safe is zero, so it cannot be tested with
    /// HasFlag.
    /// </summary>
    [Flags]
    public enum ThreatRating
    {
        Safe = 0,
        Unlikely = 1,
        Possible = 2,
        Infected = 4
    }
}
