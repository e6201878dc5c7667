using System;
using System.Windows.Forms;
using WelmeVio.Web.Mail;

namespace PrineRex.UI.ContentPanels.GlobalSettings.EmailServerSettings
{
    /// <summary>
    /// The PrineRex console's mail server settings panel (the console is not in the tree), with
    /// what the importer asks of it: load the saved mail server settings and say whether they
    /// are complete.
    /// </summary>
    public class EmailServerSettingsContent : UserControl
    {
        private MailServer mailServer;

        public void LoadMe()
        {
            mailServer = MailServer.CreateInstanceUsingSavedSettings();
        }

        /// <summary>
        /// Mail that is switched off needs nothing; switched on, it needs a server and a sender.
        /// </summary>
        public bool ValidateMe()
        {
            if (!mailServer.Enabled)
                return true;
            return !String.IsNullOrEmpty(mailServer.ServerName) && mailServer.ServerPort > 0 && !String.IsNullOrEmpty(mailServer.FromAddress.EmailAddress);
        }
    }
}
