/*
 * Groups report event arguments under a category and keeps a combined Result for the group. Each
 * AddArgs call, including the one made by the two-argument constructor, folds that argument's
 * Result into the total and appends the argument.
 */
using System.Collections;

namespace WelmeVio.BA.Restore.Reporting
{
    public class SectionSettings
    {
        public SectionSettings(string category)
        {
            this.category = category;
        }
        public SectionSettings(ReportEventArgs arg, string category) : this(category)
        {
            AddArgs(arg);
        }
        public string Category
        {
            get { return category; }
            set { category = value; }
        }
        string category;
        public ArrayList ReportEventArgs
        {
            get { return reportEventArgs; }
            set { reportEventArgs = value; }
        }
        /// <summary>
        /// Created with the instance, so AddArgs can append from the first call.
        /// </summary>
        ArrayList reportEventArgs = new ArrayList();
        public Result Result
        {
            get { return result; }
            set { result = value; }
        }
        Result result;
        public void AddArgs(ReportEventArgs arg)
        {
            // The total starts from the field's default value and combines each argument's Result
            // with +=.
            result += arg.Result;
            reportEventArgs.Add(arg);
        }
    }
}
