/*
 * Serves email notification settings over REST at the routes declared on EmailNotifications. GET
 * combines the stored notification settings with the saved mail server. PUT stores both and then
 * reads them back through ProcessGet. POST sends one trial notification. MkEmailNotifications
 * turns a settings object and a mail server into the EmailNotifications shape, so the request type
 * also carries settings back in every response. Helper gives the cache key and the last-modified
 * time, reading the same two stored sources that ProcessGet reads.
 */
using RestServiceBase = WelmeVio.WebServices.RestServiceBase<
    WelmeVio.BA.WebServices.Api.EmailNotifications,
    WelmeVio.BA.WebServices.Api.EmailNotificationsResponse>;
using WelmeVio.Functional;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.Api.Swagger;
using WelmeVio.Web.Mail;
using System;
using System.Linq;
using System.ComponentModel;
using MailServer = WelmeVio.Web.Mail.MailServer;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// GET and PUT share one route; POST to /test sends a trial notification with the submitted
    /// settings and saves nothing.
    /// </summary>
    [Authenticate]
    [Route("/notifications/email/{Scope}/{SiteId}", "GET", Summary = "Get email notification settings", Notes = "Get settings for configured email server and notifications")]
    [Route("/notifications/email/{Scope}/{SiteId}", "PUT", Summary = "Update email notification settings", Notes = "Update settings for configured email server and notifications")]
    [Route("/notifications/email/{Scope}/{SiteId}/test", "POST", Summary = "Test email server and notification settings", Notes = "Test settings for configured email server and notifications")]
    [RequiredSitePermission]
    public class EmailNotifications : IReturn<EmailNotificationsResponse>, IHasSiteId
    {
        [ApiMember(Description = "Is email notification enabled?", IsRequired = true, ParameterType = "body", DataType = "boolean", Verb = "PUT")]
        [ApiMember(Description = "Is email notification enabled?", IsRequired = true, ParameterType = "body", DataType = "boolean", Verb = "POST")]
        [Description("Is email notification enabled?")]
        public bool Enabled { get; set; }

        /// <summary>
        /// MkEmailNotifications fills this from the EmailAddress of each stored recipient, keeping
        /// the stored order.
        /// </summary>
        [ApiMember(Description = "Recipients of email notifications", IsRequired = true, ParameterType = "body", DataType = "array", Verb = "PUT")]
        [ApiMember(Description = "Recipients of email notifications", IsRequired = true, ParameterType = "body", DataType = "array", Verb = "POST")]
        [Description("Recipients of email notifications")]
        public System.Collections.Generic.List<string> ToAddresses { get; set; }

        [ApiMember(Description = "Subject of email notifications", IsRequired = true, ParameterType = "body", DataType = "string", Verb = "PUT")]
        [ApiMember(Description = "Subject of email notifications", IsRequired = true, ParameterType = "body", DataType = "string", Verb = "POST")]
        [Description("Subject of email notifications")]
        public string Subject { get; set; }

        /// <summary>
        /// Whole seconds past midnight, for example 3600 is 01:00; MkEmailNotifications drops any
        /// fraction.
        /// </summary>
        [ApiMember(Description = "Time to send notifications (seconds past midnight)", IsRequired = true, ParameterType = "body", DataType = "int", Verb = "PUT")]
        [ApiMember(Description = "Time to send notifications (seconds past midnight)", IsRequired = true, ParameterType = "body", DataType = "int", Verb = "POST")]
        [Description("Time to send notifications (seconds past midnight)")]
        public int TimeOfDay { get; set; }

        /// <summary>
        /// Scope is a path value, so it comes from the URL rather than the body.
        /// </summary>
        [ApiMember(Description = "Should notifications be for all sites on the WAN?", IsRequired = true, ParameterType = "path", DataType = "string", Verb = "PUT")]
        [ApiMember(Description = "Should notifications be for all sites on the WAN?", IsRequired = true, ParameterType = "path", DataType = "string", Verb = "POST")]
        [ApiAllowableValues("Scope", typeof(NotificationScope))]
        public NotificationScope Scope { get; set; }

        /// <summary>
        /// Documented for PUT only, though every route template contains {SiteId}; together with
        /// Scope it forms the cache key in Helper.GetKeyFields.
        /// </summary>
        [ApiMember(Description = "Site ID that these settings apply to", IsRequired = true, ParameterType = "path", DataType = "string", Verb = "PUT")]
        [Description("Site ID that these settings apply to")]
        public string SiteId { get; set; }

        /// <summary>
        /// Responses copy this from the stored MultisiteContent value; a request that omits it
        /// leaves it at 0, which sets no bits.
        /// </summary>
        [ApiMember(Description = "Bitmask of multisite email content to include - See type MultisiteNotificationMask", IsRequired = false, ParameterType = "body", DataType = "uint", Verb = "POST")]
        [ApiMember(Description = "Bitmask of multisite email content to include - See type MultisiteNotificationMask", IsRequired = false, ParameterType = "body", DataType = "uint", Verb = "PUT")]
        public uint MultiSiteInclusions { get; set; }

        /// <summary>
        /// Optional. When it is null, PUT keeps the saved server and POST tests with the saved
        /// server. When it is set, its values are applied to the saved instance on PUT and to a
        /// manual-setup instance on POST.
        /// </summary>
        [ApiMember(Description = "Mail server settings", IsRequired = false, ParameterType = "body", DataType = "MailServer", Verb = "PUT")]
        [ApiMember(Description = "Mail server settings", IsRequired = false, ParameterType = "body", DataType = "MailServer", Verb = "POST")]
        public MailServer MailServer { get; set; }
    }

    /// <summary>
    /// Carries the settings back for GET, PUT and POST; only ProcessPost sets ErrorMessage.
    /// </summary>
    public class EmailNotificationsResponse : IHasResponseStatus
    {
        [Description("Email notifications configuration settings")]
        public EmailNotifications EmailNotifications { get; set; }

        /// <summary>
        /// ProcessPost sets this to string.Empty on success or to
        /// EmailNotificationSettings.lsSendFailureText on failure; GET and PUT leave it null.
        /// </summary>
        [Description("Error message from connection test.  Empty if no error.")]
        public string ErrorMessage { get; set; }

        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Overrides ProcessGet, ProcessPut and ProcessPost of RestServiceBase. Notification settings
    /// go through WebService.Instance, and server settings go through MailServer instances and
    /// MailServerService.
    /// </summary>
    public class EmailNotificationsService : RestServiceBase
    {
        /// <summary>
        /// Builds the link from a new, empty EmailNotifications request.
        /// </summary>
        static public Link Link()
        {
            return new EmailNotifications().GetLink();
        }

        /// <summary>
        /// Converts stored settings to the API shape. TimeOfDay is cast from TotalSeconds, so
        /// 1:30:00.9 becomes 5400.9 and then 5400. The server is converted by
        /// MailServerService.MkMailServer. Scope and SiteId are not copied, so they keep their
        /// defaults in the result.
        /// </summary>
        static public EmailNotifications MkEmailNotifications(EmailNotificationSettings settings, WelmeVio.Web.Mail.MailServer mailServer)
        {
            return new EmailNotifications
            {
                Enabled = settings.Enabled,
                ToAddresses = settings.ToAddresses.Select(addr => addr.EmailAddress).ToList(),
                TimeOfDay = (int)settings.TimeOfDay.TotalSeconds,
                Subject = settings.Subject,
                MailServer = MailServerService.MkMailServer(mailServer),
                MultiSiteInclusions = settings.MultisiteContent,
            };
        }

        /// <summary>
        /// A new Helper is created each time this property is read.
        /// </summary>
        protected override RestServiceBase.HelperBase RestServiceHelper { get { return new Helper(); } }

        /// <summary>
        /// The request is passed only to the settings lookup. The mail server part comes from saved
        /// settings whatever the request holds.
        /// </summary>
        protected override EmailNotificationsResponse ProcessGet(EmailNotifications request)
        {
            return new EmailNotificationsResponse
            {
                EmailNotifications = MkEmailNotifications(WebService.Instance.GetEmailNotificationSettings(request), WelmeVio.Web.Mail.MailServer.CreateInstanceUsingSavedSettings())
            };
        }

        protected override EmailNotificationsResponse ProcessPut(EmailNotifications request)
        {
            // Notification fields are written before the mail server is touched; if this call
            // throws, the mail server update and the read-back do not run.
            WebService.Instance.UpdateEmailNotificationSettings(request);
            // A PUT without MailServer changes only notification settings and keeps the saved mail
            // server.
            if (request.MailServer != null)
            {
                MailServerService.UpdateMailServerSettings(request.MailServer, WelmeVio.Web.Mail.MailServer.CreateInstanceUsingSavedSettings());
            }
            // Reading back through ProcessGet returns the stored values, so the response shows
            // what was actually saved.
            return ProcessGet(request);
        }

        /// <summary>
        /// Unlike ProcessPut, the returned settings come from the objects built from the request
        /// and used in the test, not from a read-back of storage.
        /// </summary>
        protected override EmailNotificationsResponse ProcessPost(EmailNotifications request)
        {
            WelmeVio.Web.Mail.MailServer mailServer;
            if (request.MailServer != null)
            {
                // A manual-setup instance keeps the test from changing the saved server settings.
                mailServer = WelmeVio.Web.Mail.MailServer.CreateInstanceForManualSetup();
                MailServerService.UpdateMailServerSettings(request.MailServer, mailServer);
            }
            else
            {
                // With no MailServer in the body, only the notification fields from the request
                // are being tried, against the saved server.
                mailServer = WelmeVio.Web.Mail.MailServer.CreateInstanceUsingSavedSettings();
            }
            // Settings are built from the request's fields instead of being loaded, so the values
            // under test are the submitted ones.
            var settings = new EmailNotificationSettings(request);

            // Stays empty when the send succeeds.
            var errorMessage = string.Empty;
            try
            {
                // Any exception becomes a fixed localized message; the test result is reported in
                // ErrorMessage, not as an HTTP error.
                settings.SendNotification(mailServer, true);
            }
            catch (Exception)
            {
                // The exception's details are dropped, so the client sees only this text.
                errorMessage = EmailNotificationSettings.lsSendFailureText;
            }
            // The settings and server sent back are the same objects that were used for the send.
            return new EmailNotificationsResponse()
            {
                EmailNotifications = MkEmailNotifications(settings, mailServer),
                ErrorMessage = errorMessage
            };
        }

        /// <summary>
        /// Supplies cache metadata for the service: the key fields and the last-modified time.
        /// </summary>
        public class Helper : RestServiceBase.HelperBase
        {
            protected override System.Collections.Generic.IEnumerable<string> GetKeyFields(EmailNotifications request)
            {
                // Cached entries are keyed by Scope and SiteId.
                return CollectKeys(request.Scope, request.SiteId);
            }

            public override Maybe<DateTime> LastModified(EmailNotifications request, bool forResponse)
            {
                // The later of the two change times is used, so editing either the notification
                // settings or the mail server makes cached copies stale.
                return DateTimeEx.Max(
                    WebService.Instance.GetEmailNotificationSettings(request).LastModified,
                    WelmeVio.Web.Mail.MailServer.CreateInstanceUsingSavedSettings().LastModified);
            }
        }
    }
}
