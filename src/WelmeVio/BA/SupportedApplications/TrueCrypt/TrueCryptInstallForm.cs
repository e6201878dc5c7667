/*
 * Sets up the download-and-install form for the encryption software, with localized texts and an
 * installer to run. The static constructor loads the localized strings once. The instance
 * constructor builds the controls and localizes them. It then assigns the strings to the fields
 * and properties the base form uses for the EULA prompt, window text and progress heading.
 */
using WelmeVio.BA.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.Globalization;

namespace WelmeVio.BA.SupportedApplications.TrueCrypt
{
    [IgnoreLocalizedSettings]
    public partial class TrueCryptInstallForm : DownloadInstallForm
    {
        [LocalizedSetting]
        protected static string lsDescription = "Please wait...";
        [LocalizedSetting]
        protected static string lsText = "PrineRex - Installation of TrueCrypt-compatible encryption software";
        [LocalizedSetting]
        protected static string lsTitle = "Installing encryption software";
        [LocalizedSetting]
        private static string lsHeading = "Automatically download and install encryption software";
        [LocalizedSetting]
        private static string lsProductNameForEULA = "Encryption software";
        [LocalizedSetting]
        private static string lsMustAgreeToEULA = "You must agree to the End User License Agreement (EULA) to install the encryption software";
        [LocalizedSetting]
        private static string lsCaption = "PrineRex - Encryption software";

        static TrueCryptInstallForm()
        {
            LocalizedSettings.Load(typeof(TrueCryptInstallForm));
        }

        public TrueCryptInstallForm(TrueCryptInstaller installer)
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(TrueCryptInstallForm));
            this.installer = installer;

            productName = lsProductNameForEULA;
            eulaCaption = lsCaption;
            eulaMessage = lsMustAgreeToEULA;
            // These are assigned after LocalizeControl, so they are the values the form keeps for
            // Description, Text and Title.
            Description = lsDescription;
            Text = lsText;
            Title = lsTitle;

            root = new ActivityCollection("Root", lsHeading);
        }

        /// <summary>
        /// Uses a newly created TrueCryptInstaller when the caller supplies none.
        /// </summary>
        public TrueCryptInstallForm() : this(new TrueCryptInstaller()) { }
    }
}
