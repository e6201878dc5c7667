/*
 * Serves GET and PUT on /settings to authenticated admins, and all of it acts on the shared
 * WebServiceBase instance. GET builds a Settings DTO from the service's current values and never
 * fills in Password. PUT first checks that HTTPS has a certificate present in the local machine's
 * personal store. It then moves the firewall exception if the port changed, copies changed values
 * onto the service, sets up the admin account, saves, and schedules a restart five seconds later.
 * PUT returns what GET returns, so the caller sees the stored values.
 */
namespace WelmeVio.WebServices.Api
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net;

    using WelmeVio.BA.Help;
    using WelmeVio.Daemons.Commands;
    using WelmeVio.Functional;
    using WelmeVio.Help;
    using WelmeVio.Logging;
    using WelmeVio.Security.Cryptography;

    using ServiceStack.Common.Web;
    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface;
    using ServiceStack.ServiceInterface.ServiceModel;

    /// <summary>
    /// Settings to change
    /// </summary>
    [Authenticate]
    [RequiredRole(Roles.Admin)]
    [Route("/settings", "GET", Summary = "Get current settings", Notes = "Return current web service settings, excluding password")]
    [Route("/settings", "PUT", Summary = "Update settings", Notes = "Update web service settings")]
    public class Settings : IReturn<SettingsResponse>
    {
        [ApiMember(Description = "Hostname", IsRequired = true, ParameterType = "body", DataType = "string", Verb = "PUT")]
        [Description("Hostname")]
        public string Hostname { get; set; }

        [ApiMember(Description = "Public port", IsRequired = true, ParameterType = "body", DataType = "int", Verb = "PUT")]
        [Description("Public port")]
        public int Port { get; set; }

        [ApiMember(Description = "Use HTTPS?", IsRequired = true, ParameterType = "body", DataType = "boolean", Verb = "PUT")]
        [Description("Use HTTPS?")]
        public bool UseHttps { get; set; }

        /// <summary>
        /// ProcessPut reads only Thumbprint from this object; the other certificate fields matter
        /// only in GET responses.
        /// </summary>
        [ApiMember(Description = "HTTPS certificate.  For PUT method it must include Thumbprint.", IsRequired = false, ParameterType = "body", DataType = "Certificate", Verb = "PUT")]
        [Description("HTTPS certificate")]
        public Certificate Certificate { get; set; }

        [ApiMember(Description = "Username", IsRequired = true, ParameterType = "body", DataType = "string", Verb = "PUT")]
        [Description("Username")]
        public string Username { get; set; }

        /// <summary>
        /// GET never returns this. On PUT, an empty or null value keeps the stored password.
        /// </summary>
        [ApiMember(Description = "Password", IsRequired = true, ParameterType = "body", DataType = "string", Verb = "PUT")]
        [Description("Password")]
        public string Password { get; set; }

        [ApiMember(Description = "Email", IsRequired = true, ParameterType = "body", DataType = "string", Verb = "PUT")]
        [Description("Email")]
        public string Email { get; set; }

        /// <summary>
        /// GET fills this from the help dictionary; PUT does not read it.
        /// </summary>
        [ApiMember(Description = "Information Hyperlink for Digital Certificates, used to link to helpful information.", IsRequired = true, ParameterType = "body", DataType = "string", Verb = "PUT")]
        [Description("Digital Certificates Information Link")]
        public string DCInformationLink { get; set; }

        [ApiMember(Description = "Information Hyperlink for Setup Guide, used to link to helpful information.", IsRequired = true, ParameterType = "body", DataType = "string", Verb = "PUT")]
        [Description("Setup Guide Information Link")]
        public string SGInformationLink { get; set; }
    }

    /// <summary>
    /// Response containing settings
    /// </summary>
    public class SettingsResponse : IHasResponseStatus
    {
        [Description("Current web service settings")]
        public Settings Settings { get; set; }

        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Gets and updates settings.
    /// </summary>
    public class SettingsService : RestServiceBase<Settings, SettingsResponse>
    {
        /// <summary>
        /// A Helper class used to log helpful information such as X-WEBUI-REQUEST-UUID from the request header.
        /// </summary>
        public class Helper : HelperBase
        {
            protected override IEnumerable<string> GetKeyFields(Settings request)
            {
                return CollectKeys();
            }
        }
        protected override HelperBase RestServiceHelper { get { return new Helper(); } }

        protected override SettingsResponse ProcessGet(Settings request)
        {
            // Every read and write goes to the static instance set through SetStaticInstance; if
            // none has been set, this is null and the first member access throws.
            var service = WebServiceBase.Instance;

            return new SettingsResponse
            {
                Settings = new Settings
                {
                    Port = service.Port,
                    UseHttps = service.UseHttps,
                    Certificate = service.Certificate.Select(CertificatesService.MkCertificate).FromMaybe(null),
                    Username = service.Username,
                    Hostname = string.IsNullOrWhiteSpace(service.Hostname) ? Net.HostInfo.Hostname : service.Hostname,
                    DCInformationLink = HelpFactory.GetHelpDictionary().Get(BA.Help.Keys.MultiSiteManager.Main.digitalCertificates)
                }
            };
        }

        protected override SettingsResponse ProcessPut(Settings request)
        {
            if (request.UseHttps)
            {
                // With HTTPS on, a missing certificate or an empty thumbprint is rejected with 400
                // before any setting changes. With HTTPS off, no certificate is needed.
                if (request.Certificate == null || string.IsNullOrEmpty(request.Certificate.Thumbprint))
                {
                    throw new HttpError(HttpStatusCode.BadRequest, "No certificate for HTTPS");
                }
                else
                {
                    // The thumbprint must match a certificate in the same store that the
                    // certificates endpoint lists; an empty Maybe means no match and gives 404.
                    if (request.Certificate.Thumbprint.GetCertificateFromThumbprint(System.Security.Cryptography.X509Certificates.StoreName.My,
                        System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine).IsEmpty)
                    {
                        throw new HttpError(HttpStatusCode.NotFound, "Certificate not found");
                    }
                }
            }

            WebServiceBase service = WebServiceBase.Instance;

            // The old port's exception is removed before the new one is added. For example, moving
            // from 8080 to 8443 first disables 8080 and then enables 8443.
            if (service.Port != request.Port)
            {
                /* When we're opening/closing firewall ports in response to port changes, close the "old" one first.
                 */

                ConfigureFirewallForBACACommand firewallCmd = new ConfigureFirewallForBACACommand();
                firewallCmd.EnableFirewallExceptions = false;
                firewallCmd.BACAPort = service.Port;
                firewallCmd.ForMultiSiteManager = true;
                firewallCmd.ExecuteLocally();

                // The new port is opened only if removing the old one reported no error message,
                // but service.Port is updated either way.
                if (string.IsNullOrEmpty(firewallCmd.ErrorMessage))
                {
                    firewallCmd.EnableFirewallExceptions = true;
                    firewallCmd.BACAPort = request.Port;
                    firewallCmd.ExecuteLocally();
                }

                service.Port = request.Port;
            }

            if (service.Hostname != request.Hostname)
            {
                service.Hostname = request.Hostname;
            }

            if (service.UseHttps != request.UseHttps)
            {
                service.UseHttps = request.UseHttps;
            }

            // A null certificate leaves the stored thumbprint as it is, so turning HTTPS off
            // without a certificate keeps the old thumbprint. Equals copes with null on either
            // side.
            if (request.Certificate != null && !Equals(service.SslCertThumbprint, request.Certificate.Thumbprint))
            {
                service.SslCertThumbprint = request.Certificate.Thumbprint;
            }
            // For Username, Password and Email, an empty or null value means keep the stored one,
            // so a client can send a blank password to leave it unchanged.
            if (!string.IsNullOrEmpty(request.Username) && service.Username != request.Username)
            {
                service.Username = request.Username;
            }
            if (!string.IsNullOrEmpty(request.Password) && service.Password != request.Password)
            {
                service.Password = request.Password;
            }
            if (!string.IsNullOrEmpty(request.Email) && service.Email != request.Email)
            {
                service.Email = request.Email;
            }

            // Receives the raw request values, including empty ones that the checks above skipped.
            service.SetupAdminAccount(request.Username, request.Password);

            EventLog.LogDebug(this, "ProcessPut", "Saving settings");
            // Saves the changes before the restart is scheduled, so they are stored even if the
            // restart fails.
            service.Save();

            int restartAfterSeconds = 5;

            EventLog.LogDebug(this, "ProcessPut", string.Format("AppHost will restart in {0} seconds", restartAfterSeconds));

            // Delay to restart AppHost, so that response message is returned before AppHost is restarted
            Functional.Async.Async.IgnoreExceptions(Functional.Async.Async.Then(Functional.Async.Async.TaskDelay(TimeSpan.FromSeconds(restartAfterSeconds))
                , () =>
                {
                    EventLog.LogDebug(this, "ProcessPut", "AppHost about to restart");
                    try
                    {
                        // Restart calls Stop and then Start on the same instance. A failure is
                        // only logged, because the response has already been returned by then.
                        service.Restart();
                    }
                    catch (Exception e)
                    {
                        EventLog.LogError(this, ErrorLevel.Error, string.Empty, "ProcessPut", e, "Exception during restart");
                    }
                }));

            // Returns the GET view of the values just stored; ProcessGet does not read the request
            // it is given.
            return ProcessGet(request);
        }
    }
}
