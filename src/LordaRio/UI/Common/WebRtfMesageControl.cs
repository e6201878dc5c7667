/*
 * Displays message text in a read-only rich text box when CommonUtils.CheckServerCoreOs returns
 * true, or in a supplied browser that fills the control.
 */
using System.Windows.Forms;

namespace LordaRio.UI.Common
{
	public class WebRtfMesageControl : WebBrowserRTBControl
	{
		public WebRtfMesageControl() : base()
		{
			if(CommonUtils.CheckServerCoreOs())
			{
				TextBox = new RichTextBox50W()
				{
					Dock = DockStyle.Fill,
					ReadOnly = true,
					BorderStyle = BorderStyle.None,
					BackColor = System.Drawing.SystemColors.Window,
					DetectUrls = false
				};
				//The standalone .RichTextBox is a bit small when Font = Regular font
				TextBox.Font = new System.Drawing.Font(TextBox.Font.FontFamily, 10);
				// The panel copies the text box colour so its 5-pixel left padding blends into the
				// text area.
				Panel textBoxHost = new Panel()
				{
					Dock = DockStyle.Fill,
					BackColor = TextBox.BackColor,
					Padding = new Padding(5,0,0,0)
				};
				textBoxHost.Controls.Add(TextBox);
				Controls.Add(textBoxHost);
			}
				
		}
        public WebRtfMesageControl(UGWebBrowser wb)
        {
            // This constructor runs no OS check, so the given browser is always added.
            WbBrowser = wb;
            Controls.Add(WbBrowser);
            WbBrowser.Dock = DockStyle.Fill;
        }
        
        public bool ScrollBarsEnabled
        {
            set
            {
                // When the check returns true, the value is ignored.
                if(!CommonUtils.CheckServerCoreOs())
                {
                    WbBrowser.ScrollBarsEnabled = value;
                }
            }
        }
    }
}
