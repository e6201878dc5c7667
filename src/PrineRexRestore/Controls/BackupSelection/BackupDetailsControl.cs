using System.Windows.Forms;
using WelmeVio.Globalization;

namespace PrineRexRestore.Controls.BackupSelection
{
    /// <summary>
    /// The details of a backup shown where the console asks for it: its job, when it ran, on which
    /// computer and where it was written.
    /// </summary>
    public class BackupDetailsControl : UserControl
    {
        private readonly Label detailsLabel = new Label();
        private WelmeVio.FileCatalogue.FileCatalogue catalogue;

        [LocalizedSetting]
        [LocalizedSettingVerification(4)]
        static string lsDetails = "Job: {0}\nBackup time: {1}\nComputer: {2}\nBackup: {3}";

        public BackupDetailsControl()
        {
            detailsLabel.Dock = DockStyle.Fill;
            Controls.Add(detailsLabel);
        }

        public WelmeVio.FileCatalogue.FileCatalogue Catalogue
        {
            get { return catalogue; }
            set
            {
                catalogue = value;
                detailsLabel.Text = catalogue == null ? string.Empty :
                    string.Format(lsDetails, catalogue.JobName, catalogue.JobRunTime.ToLocalTime().ToString("g"), catalogue.ComputerName, catalogue.BackupLocation);
            }
        }
    }
}
