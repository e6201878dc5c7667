/*
 * Carries the execution key of one job run.
 */
namespace WelmeVio.BA.WebAPI.Models
{
    public class BackupJobRun
    {
        public string ExecutionKey { get; set; }
    }
}
