using System;

namespace WelmeVio.Core
{

    /// <summary>
    /// Switches may start with "/" or "-" and are matched case-insensitively against names given
    /// without the prefix, e.g. "-Silent" matches "silent".
    /// </summary>
    public class CommandLineHelper
    {

        /// <summary>
        /// Is this parameter a command line parameter
        /// </summary>
        /// <param name="actualParameter">The command line parameter</param>
        /// <returns>yes|no</returns>
        public static bool IsCommandLineParameter(string actualParameter)
        {
            bool retVal = false;

            // A null argument throws NullReferenceException; an empty string is simply not a
            // switch.
            if ((actualParameter.StartsWith("/")) || (actualParameter.StartsWith("-")))
            {
                retVal = true;
            }

            return retVal;
        }


        /// <summary>
        /// Is this parameter a command line parameter
        /// </summary>
        /// <param name="actualParameter">The actual command line parameter</param>
        /// <param name="parameterNames">An array of suffixes without a '/' or '-'</param>
        /// <returns>yes|no</returns>
        public static bool IsCommandLineParameter(string actualParameter, string[] parameterNames)
        {
            bool retVal = false;

            if (CommandLineHelper.IsCommandLineParameter(actualParameter))
            {
                foreach (string arg in parameterNames)
                {
                    // Matching is whole-name only, with no value suffix: "/log=x" does not match
                    // "log".
                    if (string.Equals(actualParameter.Substring(1), arg, StringComparison.InvariantCultureIgnoreCase))
                    {
                        retVal = true;
                        break;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Is this parameter a command line parameter
        /// </summary>
        /// <param name="actualParameter">The actual command line parameter</param>
        /// <param name="parameterName">A single prefix without a '/' or '-'</param>
        /// <returns>yes|no</returns>
        public static bool IsCommandLineParameter(string actualParameter, string parameterName)
        {
            return CommandLineHelper.IsCommandLineParameter(actualParameter, new string[] { parameterName });
        }
    }
}
