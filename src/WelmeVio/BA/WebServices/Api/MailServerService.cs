/*
 * Lets clients save or test a machine's outgoing mail server settings. PUT loads the saved
 * configuration, overwrites it from the request through UpdateMailServerSettings, and returns the
 * resulting values mapped back by MkMailServer. POST fills a separate manual-setup instance from
 * the same request, connects, and sends a plain-text test message to the sender's own address. Any
 * failure is reported in ErrorMessage rather than as an error status. The test subject, body and
 * failure text are localizable strings loaded by the static constructor.
 */
using System;
using System.ComponentModel;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using System.Linq;
using WelmeVio.Globalization;
using WelmeVio.Web.Mail;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.Api.Swagger;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using PrineRex;

namespace WelmeVio.BA.WebServices.Api
{
    #region Request

    /// <summary>
    /// Get, test or update mail server.
    /// </summary>
    [Route("/machines/{MachineId}/notifications/mailserver", "PUT",
        Summary = "Update mail server settings",
        Notes = "Update settings for configured mail server")]
    [Route("/machines/{MachineId}/notifications/mailserver/test", "POST",
        Summary = "Test mail server settings",
        Notes = "Test mail server settings.")]
    [AuthenticateAttribute()]
    public class MailServer: IHasMachineId, IReturn<MailServerResponse>
    {
        [MachineIdApiMember()]
        public string MachineId { get; set; }

        [UseShortTimeoutApiMember()]
        public bool UseShortTimeout { get; set; }

        [KnownReachableOnlyApiMember()]
        public bool KnownReachableOnly { get; set; }

        [ApiMember(Description = "Is mail server enabled?", IsRequired = true,
            ParameterType = "body", DataType = "boolean", Verb = "PUT")]
        [Description("Is mail server enabled?")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Must name a ConnectionType member, matched without regard to case;
        /// UpdateMailServerSettings shows what a value that does not parse becomes.
        /// </summary>
        [ApiMember(Description = "Connection type", IsRequired = true,
            ParameterType = "body", DataType = "string", Verb = "PUT")]
        [ApiAllowableValues("ConnectionType", typeof(ConnectionType))]
        [Description("Connection type")]
        public string ConnectionType { get; set; }

        [ApiMember(Description = "Name of sender", IsRequired = false,
            ParameterType = "body", DataType = "string", Verb = "PUT")]
        [Description("Name of sender")]
        public string FromName { get; set; }

        [ApiMember(Description = "Email address of sender", IsRequired = true,
            ParameterType = "body", DataType = "string", Verb = "PUT")]
        [Description("Email address of sender")]
        public string FromAddress { get; set; }

        [ApiMember(Description = "Password", IsRequired = false,
            ParameterType = "body", DataType = "string", Verb = "PUT")]
        [Description("Password")]
        public string Password { get; set; }

        [ApiMember(Description = "Server name", IsRequired = true,
            ParameterType = "body", DataType = "string", Verb = "PUT")]
        [Description("Server name")]
        public string ServerName { get; set; }

        [ApiMember(Description = "Server port", IsRequired = true,
            ParameterType = "body", DataType = "int", Verb = "PUT")]
        [Description("Server port")]
        public int ServerPort { get; set; }

        [ApiMember(Description = "Username", IsRequired = false,
            ParameterType = "body", DataType = "string", Verb = "PUT")]
        [Description("Username")]
        public string Username { get; set; }
    }
    #endregion

    #region Response

    public class MailServerResponse : IHasResponseStatus
    {
        /// <summary>
        /// The settings after they were applied, mapped back by MkMailServer.
        /// </summary>
        [Description("Mail server configuration settings")]
        public MailServer MailServer { get; set; }

        [Description("Error message from connection test.  Empty if no error.")]
        public string ErrorMessage { get; set; }

        [ResponseStatusDescriptionAttribute]
        public ResponseStatus ResponseStatus { get; set; }
    }

    #endregion

    #region Service
    public class MailServerService: RoutableRestServiceBase<MailServer, MailServerResponse>
    {
        /// <summary>
        /// The initializers supply the default text. The static constructor passes this type to
        /// LocalizedSettings.Load, and it runs before any of these fields is first used.
        /// </summary>
        [LocalizedSetting()] private static string lsPrineRexTest = "PrineRex test";
        [LocalizedSetting()] private static string lsPrineRexTestPrineRexHasSuccesfullySentEm = "PrineRex test.  PrineRex has successfully sent emails using your mail server settings.  Please disregard this email.";
        [LocalizedSetting()] protected static string lsSendFailureText = "Failure to send email to 'from' address.  Check value in the from email field.";

        static MailServerService()
        {
            LocalizedSettings.Load(typeof(MailServerService));
        }

        public static Link Link()
        {
            return new MailServer().GetLink();
        }

        /// <summary>
        /// Maps the mail library's settings object to the API shape: the connection type enum
        /// becomes its name, and the sender MailAddress is split into FromName and FromAddress.
        /// </summary>
        public static MailServer MkMailServer(Web.Mail.MailServer mailServer)
        {
            var connectionType = mailServer.ConnectionType;
            var fromAddress = mailServer.FromAddress;
            return new MailServer
            {
                Enabled = mailServer.Enabled,
                ConnectionType = connectionType.ToString(),
                FromName = fromAddress.Name,
                FromAddress = fromAddress.EmailAddress,
                Password = mailServer.Password,
                ServerName = mailServer.ServerName,
                ServerPort = mailServer.ServerPort,
                Username = mailServer.Username
            };
        }

        /// <summary>
        /// Copies every request field onto mailServer and then calls SaveSettings; both ProcessPut
        /// and the test in ProcessPost depend on it. Null strings are stored as empty strings.
        /// </summary>
        public static void UpdateMailServerSettings(MailServer request, Web.Mail.MailServer mailServer)
        {
            mailServer.Enabled = request.Enabled;
            var connectionType = Web.Mail.ConnectionType.None;
            // Case is ignored, so names differing only in letter case match the same member. On
            // failure, including a null string, TryParse writes the enum's zero value into
            // connectionType.
            Enum.TryParse(request.ConnectionType, true, out connectionType);
            mailServer.ConnectionType = connectionType;
            mailServer.FromAddress = new MailAddress(request.FromName ?? string.Empty, request.FromAddress ?? string.Empty);
            mailServer.Password = request.Password ?? string.Empty;
            mailServer.Username = request.Username ?? string.Empty;
            mailServer.ServerName = request.ServerName ?? string.Empty;
            mailServer.ServerPort = request.ServerPort;
            mailServer.SaveSettings();
        }

        protected override MailServerResponse ProcessPut(MailServer request)
        {
            // Starts from the saved configuration, so the response shows the values after they
            // were overwritten and saved.
            var mailServer = WelmeVio.Web.Mail.MailServer.CreateInstanceUsingSavedSettings();
            UpdateMailServerSettings(request, mailServer);
            return new MailServerResponse
            {
                MailServer = MkMailServer(mailServer),
                ErrorMessage = string.Empty
            };
        }

        /// <summary>
        /// Test request
        /// </summary>
        protected override MailServerResponse ProcessPost(MailServer request)
        {
            // Uses a manual-setup instance rather than the saved one, so the test runs with the
            // settings from the request.
            var mailServer = WelmeVio.Web.Mail.MailServer.CreateInstanceForManualSetup();
            UpdateMailServerSettings(request, mailServer);
            var errorMessage = string.Empty;
            try
            {
                // Connect sits inside the outer try, so a connection failure is caught below and
                // never reaches the inner Disconnect.
                mailServer.Connect();
                try
                {
                    var content = new MailContent
                    {
                        Subject = lsPrineRexTest,
                        PlainTextBody = lsPrineRexTestPrineRexHasSuccesfullySentEm
                    };

                    var recipients = new MailRecipients();
                    // The test message goes to the sender's own address as plain text, so no
                    // separate recipient is needed.
                    var fromAddress = mailServer.FromAddress;
                    fromAddress.ContentType = MailContentType.PlainText;
                    recipients.AddTo(fromAddress);

                    // A false return without an exception is reported with the localized failure
                    // text.
                    if (mailServer.SendMail(content, recipients) == false)
                    {
                        errorMessage = lsSendFailureText;
                    }
                }
                finally
                {
                    // Runs after every send outcome, including an exception, before the outer
                    // catch records the exception.
                    mailServer.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Any exception from connecting, sending or disconnecting becomes ErrorMessage,
                // and the response stays an ordinary success.
                errorMessage = ex.Message;
            }
            // ErrorMessage is empty only when connect, send and disconnect all succeeded.
            return new MailServerResponse
            {
                MailServer = MkMailServer(mailServer),
                ErrorMessage = errorMessage
            };
        }
    }
    #endregion
}
