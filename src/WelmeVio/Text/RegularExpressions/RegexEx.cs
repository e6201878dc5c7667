/*
 * Matches a regex against a string and copies the named groups into a dictionary keyed by group
 * name. It returns null when the regex does not match or a required group took no part in the
 * match.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace WelmeVio.Text.RegularExpressions
{
    public static class RegexEx
    {
        public static Dictionary<string, string> TryParse(Regex regex, string stringToParse, params string[] captureNames)
        {
            Dictionary<string, string> resultList = new Dictionary<string, string>();

            Match match = regex.Match(stringToParse);
            if (!match.Success)
            {
                return null;
            }
            else
            {
                for (int i = 0; i < captureNames.Length; ++i)
                {
                    string captureName = captureNames[i];
                    // A leading '*' marks a group as optional: '*tail' is read as group 'tail' and
                    // may be unmatched, in which case its Value is an empty string.
                    bool optional = captureName.StartsWith("*");
                    if (optional)
                    {
                        captureName = captureName.Substring(1);
                    }

                    Group group = match.Groups[captureName];

                    if (!optional)
                    {
                        if ((group == null) || (!group.Success))
                        {
                            return null;
                        }
                    }

                    // Dictionary.Add throws ArgumentException if the same name is listed twice,
                    // including as 'x' and '*x'.
                    resultList.Add(captureName, group.Value);
                }
            }

            return resultList;
        }

    }

}
