/*
 * Holds two flags for how a job run started by hand is treated.
 */
namespace WelmeVio.BA.WebAPI.Models
{
    public class ManualJobRunParameters
    {
        public bool RunAsNextBackup { get; set; }
        public bool SkipScheduledBackup { get; set; }
    }
}
