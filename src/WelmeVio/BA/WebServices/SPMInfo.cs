/*
 * Captures the SPM statistics array from the ImageBackupHistory singleton when constructed,
 * exposing it read-only through SpmStats; GetCurrent simply builds a new instance, so each call
 * takes a new reading from the history.
 */
using System.Windows.Forms;
using WelmeVio;
using WelmeVio.Settings;
using WelmeVio.Logging;
using WelmeVio.Scheduling;
using WelmeVio.Rsync;



namespace WelmeVio.BA.WebServices
{
    public class SPMInfo
    {
        //Fields
        SpmStats[] spmStats;

        //Constructors
        public SPMInfo()
        {
            Init();
        }

        //Static Methods
        public static SPMInfo GetCurrent()
        {
            return new SPMInfo();
        }

        //Methods
        void Init()
        {
            ImageBackupHistory imgBackupHistory = ImageBackupHistory.Instance;
            spmStats = imgBackupHistory.AllSpmStats;
        }

        //Properties
        public WelmeVio.BA.SPM.SpmStats[] SpmStats
        {
            get { return spmStats; }
        }
    }
}
