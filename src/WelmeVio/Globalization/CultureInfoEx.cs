/*
 * Holds locale identifier values as public integer constants; the class has no state and its
 * constructor does nothing.
 */
#pragma warning disable 1591

namespace WelmeVio.Globalization
{
    public class CultureInfoEx
    {
        public CultureInfoEx()
        {
        }

        #region Constants

        /// <summary>
        /// Compile-time constants, so callers get these values built in when they compile.
        /// </summary>
        public const int LOCALE_NEUTRAL = 0x000;
        public const int LOCALE_USER_DEFAULT = 0x0400;
        public const int LOCALE_SYSTEM_DEFAULT = 0x0800;
        public const int LOCALE_CUSTOM_DEFAULT = 0x0c00;
        public const int LOCALE_CUSTOM_UNSPECIFIED = 0x1000;
        public const int LOCALE_INVARIANT = 0x007f;

        #endregion
    }
}

#pragma warning restore 1591
