using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace WelmeVio.Web
{
    /// <summary>
    /// A web address that the program opens in the user's default browser; when the browser does
    /// not open, the user is shown the address to open by hand (WebAddressCouldNotOpenForm).
    /// </summary>
    public class WebAddress
    {
        private readonly string text;

        public WebAddress(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The address as given.
        /// </summary>
        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Opens the address in the default browser, showing the address to the user if that fails.
        /// </summary>
        public bool ShowInBrowser(IWin32Window owner)
        {
            return ShowInBrowser(true, owner);
        }

        /// <summary>
        /// Opens the address in the default browser. Returns whether the browser started; on failure
        /// the address is shown to the user when showFailureForm is set.
        /// </summary>
        public bool ShowInBrowser(bool showFailureForm, IWin32Window owner)
        {
            try
            {
                Process.Start(text);
                return true;
            }
            catch (Exception)
            {
                if (showFailureForm)
                {
                    using (WebAddressCouldNotOpenForm form = new WebAddressCouldNotOpenForm(this))
                    {
                        form.ShowDialog(owner);
                    }
                }
                return false;
            }
        }

        public static bool ShowInBrowser(string address, IWin32Window owner, bool showFailureForm)
        {
            return new WebAddress(address).ShowInBrowser(showFailureForm, owner);
        }

        /// <summary>
        /// The address with its path percent-escaped for ColdFusion servers, which mis-read
        /// unescaped characters in a path: FileName escapes the last path segment (the file
        /// name), All every segment, None leaves the address as it is.
        /// </summary>
        public static Uri FixForColdFusion(ColdFusionFixLevel level, Uri address)
        {
            if (level == ColdFusionFixLevel.None)
                return address;
            string[] segments = address.AbsolutePath.Split('/');
            for (int i = level == ColdFusionFixLevel.All ? 0 : segments.Length - 1; i < segments.Length; i++)
            {
                segments[i] = Uri.EscapeDataString(Uri.UnescapeDataString(segments[i]));
            }
            var builder = new UriBuilder(address);
            builder.Path = string.Join("/", segments);
            return builder.Uri;
        }
    }
}
