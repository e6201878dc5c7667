namespace WelmeVio.BA.SupportedApplications.TrueCrypt
{
    partial class TrueCryptInstallForm
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }

        #endregion
    }
}
