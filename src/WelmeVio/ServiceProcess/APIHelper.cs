using System;

namespace WelmeVio.ServiceProcess
{
    /// <summary>
    /// Helpers for values that come back from Windows API calls.
    /// </summary>
    public static class APIHelper
    {
        /// <summary>The text of a character buffer up to its terminating null character.</summary>
        public static string StringFromCharArray(char[] chars)
        {
            int length = Array.IndexOf(chars, '\0');
            return new string(chars, 0, length < 0 ? chars.Length : length);
        }
    }
}
