/*
 * Summarizes a failed backup: job id and name, failure reasons and a report URL.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models
{
    public class FailedBackup
    {
        public string JobId { get; set; }
        public string JobName { get; set; }
        public IEnumerable<string> FailureReasons { get; set; }
        public string ReportUrl { get; set; }
    }
}
