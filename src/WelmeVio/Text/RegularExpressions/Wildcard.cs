/*
 * Turns a file-style wildcard into an anchored regex and, as a Regex subclass, matches with it
 * directly.
 */
using System;
using System.Text.RegularExpressions;

namespace WelmeVio.Text.RegularExpressions
{
    [Serializable()]
    public class Wildcard : Regex
    {
        public Wildcard(string pattern)
            : base(WildcardToRegex(pattern))
        {
        }

        public Wildcard(string pattern, RegexOptions options)
            : base(WildcardToRegex(pattern), options)
        {
        }

        public static string WildcardToRegex(string pattern)
        {
            // Escape turns '*' into \* and '?' into \?, which are then mapped to .* and . in turn,
            // and '*.*' collapses to a single .*, so it also matches names with no dot. Example:
            // 'a?.txt' gives ^a.\.txt$.
            return "^" + Regex.Escape(pattern).
                Replace("\\*\\.\\*", ".*").
                Replace("\\*", ".*").
                Replace("\\?", ".") + "$";
        }
    }
}
