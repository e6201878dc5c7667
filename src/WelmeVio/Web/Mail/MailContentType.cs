/*
 * The explicit numbers 0 to 3 keep each value's code fixed; Summary's Description reads Small, not
 * Summary.
 */
using System.Net.Mail;
using WelmeVio.Globalization;
using WelmeVio.Text;
using Mabry.Net.Mime;

namespace WelmeVio.Web.Mail {
/// <summary>MIME type byte for content in send email requests. Also comptaible with legacy RoboEngine email codes (<see cref="PendingEmails"/>)</summary>
[WelmeVio.Globalization.LocalizedSetting]
public enum MailContentType { [Description("None")] None=0x0, [Description("HTML")] HTML=0x1, [Description("Plain")] PlainText=0x2,
	[Description("Small")] Summary=0x3
}
}
