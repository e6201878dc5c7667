/*
 * Shows a dialog with only an OK button, telling the user to copy a 32-bit DLL by hand, and offers
 * a link that opens help in a browser. The static strings carry attributes that map them onto
 * designer control properties. The constructor builds the controls before localizing, so the
 * localized text replaces the designer text.
 */
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.BA.Help;
using WelmeVio.Custom;
using WelmeVio.Help;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Web;

namespace WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
{
	public partial class Exchange08dllPopup : BannerForm
    {		
		/// <summary>
		/// The attribute names the target control and property, and entries that give only a
		/// property name apply to the form itself.
		/// </summary>
		[TargetedLocalizedSetting("label1", "Text")]
		protected static string lsLabel1Text = "PrineRex has detected that you are attempting to back up an Exchange 2007 server from a 32-bit operating system.  This is possible, but PrineRex cannot copy the required .dll from the Exchange server.\n\nTo proceed, you must manually copy a 32-bit version of the file esebcli2.dll into the PrineRex install directory.";

		[TargetedLocalizedSetting("instructionsLinkLabel", "Text")]
		protected static string lsInstructionsLinkLabelText = "Click here for further instructions";
		
		[TargetedLocalizedSetting("Description")]
		protected static string lsDescription = "The file available to PrineRex is innappropriate.";

		[TargetedLocalizedSetting("Text")]
		protected static string lsText = "PrineRex - Exchange";

        [TargetedLocalizedSetting("Title")]
		protected static string lsTitle = "Esebcli2.dll install failed"; 
        
		/// <summary>
		/// A field initializer runs before the constructor body, so the help address is looked up
		/// for each instance even if the link is never clicked.
		/// </summary>
		private string dllCopyHelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Backup.Main.exchangeBackups);

		public Exchange08dllPopup() : base()
		{
			InitializeComponent();
			// Must follow InitializeComponent because the named controls have to exist before
			// their properties can be set.
			LocalizedSettings.LocalizeControl(this, typeof(Exchange08dllPopup));
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        private void instructionsLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the help address looked up earlier and passes this form as the owner.
            new WebAddress(dllCopyHelpLink).ShowInBrowser(true, this);            
        }

	}
}
