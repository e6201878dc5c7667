/*
 * Proxy choice; DotNetDefault is 0 and so the unset default.
 */
using System.CodeDom.Compiler;
using System.Net.Mail;
using System.Windows.Forms;
using WelmeVio.OAuth2;
using WelmeVio.Text;



namespace WelmeVio.Web {
public enum WebProxyMode { DotNetDefault, ForceNoProxy, SpecificProxy }
}
