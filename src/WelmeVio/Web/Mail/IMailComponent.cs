/*
 * Contract that lets mail work run through interchangeable component suites: Init, two Connect
 * overloads (one with server, user name and password, one with OAuth2 credentials), SendEmail and
 * Disconnect, with CommunicationLog exposing the exchange. MailComponentType names the suites
 * available.
 */
using WelmeVio.OAuth2;


namespace WelmeVio.Web.Mail {
/// <summary>Wrapper for different component suites that can be inherited to run mail operations via different components.</summary>
public interface IMailComponent {
	string CommunicationLog {get;}
	void Init();
	void Connect(ConnectionType connectionType, string serverName, bool hasAuthentication, string userName,
		string password, int popTimeoutInSeconds, int serverPort, int smtpTimeoutInSeconds);
	void Connect(string serverName, OAuth2Credentials credentials, int serverPort, int smtpTimeoutInSeconds, BaseAuth auth);
	void Disconnect();
	bool SendEmail(MailContentType mailContentType, MailAddress fromAddress, MailContent message,
		MailRecipients recipients);
}
public enum MailComponentType { Mabry, Chilkat }
}
