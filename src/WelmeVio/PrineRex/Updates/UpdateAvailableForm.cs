namespace WelmeVio.PrineRex.Updates
{
    using WelmeVio.Globalization;

    /// <summary>
    /// Shows whether a newer version of the software can be downloaded.
    /// </summary>
    public partial class UpdateAvailableForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
    {
        /// <summary>
        /// Initializes a new <see cref="UpdateAvailableForm"/>.
        /// </summary>
        public UpdateAvailableForm()
        {
            InitializeComponent();
            // Localization must follow InitializeComponent because the controls must exist;
            // localized values then replace the designer's default text.
            LocalizedSettings.LocalizeControl(this, typeof(UpdateAvailableForm));
        }
    }
}
