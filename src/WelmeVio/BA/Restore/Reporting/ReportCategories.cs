using System;
using System.Collections.Generic;

namespace WelmeVio.BA.Restore.Reporting
{
    /// <summary>
    /// The categories (report sections) one report entry belongs to, in the order given.
    /// </summary>
    [Serializable]
    public class ReportCategories : List<string>
    {
        public ReportCategories(IEnumerable<string> categories)
        {
            if (categories != null)
                foreach (string category in categories)
                    if (!string.IsNullOrEmpty(category)) Add(category);
        }
    }
}
