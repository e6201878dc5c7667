/*
 * Lets a traversal filter paths with a wildcard by handing the FilePathFilter base a predicate
 * that tests only the path's file name, not its directory part.
 */
namespace WelmeVio.Traverser
{
    using WelmeVio.Text.RegularExpressions;
    using System;
    using System.Text.RegularExpressions;

    [Serializable]
    public class FilePathFilterWildcard : FilePathFilter
    {
        public FilePathFilterWildcard(Wildcard wildcard) : base(path => wildcard.IsMatch(path.FileName.Name))
        { }

        /// <summary>
        /// A bare pattern defaults to case-insensitive, culture-invariant matching, so "*.TXT" also
        /// matches "notes.txt"; use the overload taking RegexOptions to change this.
        /// </summary>
        public FilePathFilterWildcard(string pattern) : this(new Wildcard(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
        { }

        public FilePathFilterWildcard(string pattern, RegexOptions regexOptions) : this(new Wildcard(pattern, regexOptions))
        { }
    }
}
