/*
 * Records one match: the matched text, the pattern it came from, its start offset and the
 * parameters taken from it, with End derived from Start and the text's length.
 */
using System;

namespace WelmeVio.Text.CStyleExpressions
{
    [Serializable()]
    public class CStyleMatch
    {
        /// <summary>
        /// End is exclusive: a Value of length 4 at Start 10 gives End 14.
        /// </summary>
        public int End => Start + Value.Length;
        public readonly string Value;
        public readonly string Pattern;
        public readonly int Start;
        public readonly string[] Parameters;

        internal CStyleMatch(string value, string logString, int start, string[] parameters)
        {
            Value = value;
            Pattern = logString;
            Start = start;
            Parameters = parameters;
        }
    }
}
