/*
 * Immutable payload for one report item: up to three strings, a Result and a set of categories,
 * readable only through getters after construction. Every convenience constructor chains into the
 * five-argument one, which builds the stored values. The others turn category names into
 * ReportCategories, make the Result from nothing or from a TaskOutcome, and leave String3 empty.
 */
using System;
using static WelmeVio.Replicator.TreeReplicator;
namespace WelmeVio.BA.Restore.Reporting
{
    [Serializable ()]
    public class ReportEventArgs : EventArgs
    {
        Result result;

        /// <summary>
        /// A null third string becomes empty so String3 is never null; the first two strings and
        /// the category are stored as given.
        /// </summary>
        public ReportEventArgs(string string1, string string2, string string3, Result result, ReportCategories category)
        {
            this.string1 = string1;
            this.string2 = string2;
            this.string3 = string3 ?? string.Empty;
            this.result = result;
            this.categories = category;
        }
        /// <summary>
        /// The second and third strings default to empty and the result to a default Result.
        /// </summary>
        public ReportEventArgs(string string1, string category)
            : this(string1, string.Empty, string.Empty, new Result(), new ReportCategories(new [] { category }))
        {
        }
        /// <summary>
        /// This overload is picked only when at least one category string follows. A call with
        /// exactly two strings binds to the (string1, category) constructor instead, so ("a", "b")
        /// makes "b" a category and leaves String2 empty.
        /// </summary>
        public ReportEventArgs(string string1, string string2, params string[] category)
            : this(string1, string2, string.Empty, new Result(), new ReportCategories(category))
        {
        }
        public ReportEventArgs(string string1, string string2, Result result, params string[] category)
            : this(string1, string2, string.Empty, result, new ReportCategories(category))
        {
        }
        /// <summary>
        /// The TaskOutcome is wrapped in a new Result, so callers can report an outcome without
        /// building a Result themselves.
        /// </summary>
        public ReportEventArgs(string string1, string string2, TaskOutcome result, params string[] category)
            : this(string1, string2, string.Empty, new Result(result), new ReportCategories(category))
        {
        }

        public Result Result
        {
            get { return result; }
        }
        string string1;
        public string String1
        {
            get { return string1; }
        }
        string string2;
        public string String2
        {
            get { return string2; }
        }
        /// <summary>
        /// The initializer is always overwritten, because every constructor ends in the
        /// five-argument one.
        /// </summary>
        string string3 = "";
        public string String3
        {
            get { return string3; }
        }
        ReportCategories categories;
        public ReportCategories Categories
        {
            get { return categories; }
        }

    }
}
