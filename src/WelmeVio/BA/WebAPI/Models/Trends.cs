/*
 * Chart data: named trends, each holding a series of name and value points. The lower-case
 * property names appear unchanged in JSON.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models
{
    public class TrendItem
    {
        public string name { get; set; }
        public IEnumerable<SeriesItem> series { get; set; }
    }

    public class SeriesItem
    {
        public string name { get; set; }
        public double value { get; set; }
    }
}
