/*
 * Sends notifications by email, SMS and net-send, prints them, and saves them as files. It uses
 * one process-wide instance that, where possible, is forwarded to a copy in a separate AppDomain.
 * GetInstance creates the local singleton, then asks SafeInstance for the copy in that domain,
 * falling back to the local object if the domain can't be set up. Support mode sends email only to
 * the support address and makes net-send, printing and file saving do nothing. Cleanup disposes
 * the copy and unloads its domain before the base cleanup runs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Remoting.Contexts;
using System.Runtime.CompilerServices;
using WelmeVio.BA.GlobalSelections.File;
using WelmeVio.BA.GlobalSelections.Email;
using WelmeVio.Globalization;
using WelmeVio.HelperApplications;
using WelmeVio.Text;
using WelmeVio.Web.Mail;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.Preferences;
using WelmeVio.BA.SMS;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// Summary description for NotificationService.
	/// </summary>
	[Serializable, Synchronization, ClassSetting(ClassSectionType.FileLocations)]
	public class NotificationService : SettingsBase
	{
		private const string NOTIFICATION_APPDOMAIN_NAME = "NotificationServiceDomain";

	    /// <summary>
	    /// Set once, on the first GetInstance call, and kept for the life of the process.
	    /// </summary>
	    [NonSetting] private static NotificationService StaticInstance;
		/// <summary>
		/// Lazily created copy of the service, either a proxy into notificationDomain or a local
		/// object when already running inside that domain. It is null until first used, after a
		/// failed setup, or after the domain unloads.
		/// </summary>
		[NonSetting] private NotificationService safeInstance;
		[NonSetting] private AppDomain notificationDomain;

		/// <summary>
		/// {0} is filled with the destination's FileType. The same text is used for the success log
		/// entry and for both error entries in SaveFile.
		/// </summary>
		[LocalizedSetting] private static string lsSaveFile = "Saving {0} file notification.";

		static NotificationService()
		{
			StaticSettings.Load(typeof(NotificationService));
		}

		public NotificationService(SerializationInfo info, StreamingContext context) : base(info, context) {}

		/// <summary>
		/// Returns an instance of the notification service running on the primary app domain. This is used 
		/// to let instances running on other app domains access the singleton instance running on 
		/// on the primary app domain (controller).
		/// </summary>
		protected NotificationService SafeInstance
		{
			get
			{
				// Inside the domain named NOTIFICATION_APPDOMAIN_NAME a plain local instance is
				// built, so an instance created there does not start yet another domain.
				if (this.safeInstance == null)
				{
					try
					{
						if ( AppDomain.CurrentDomain.FriendlyName == NotificationService.NOTIFICATION_APPDOMAIN_NAME)
						{
							this.safeInstance = new NotificationService();
						}
						else
						{
							this.notificationDomain = AppDomain.CreateDomain 
								(
								NotificationService.NOTIFICATION_APPDOMAIN_NAME,
								AppDomain.CurrentDomain.Evidence, 
								AppDomain.CurrentDomain.BaseDirectory,
								AppDomain.CurrentDomain.RelativeSearchPath,
								false
								);

							// Clears safeInstance when the domain unloads, so the next access
							// builds a new copy.
							this.notificationDomain.DomainUnload += new EventHandler(notificationDomain_DomainUnload);

							this.safeInstance = (NotificationService)this.notificationDomain.CreateInstanceAndUnwrap
								(
								this.GetType().Assembly.FullName, 
								this.GetType().FullName
								);

						}
					}
					catch
					{
						// On any failure a partly created domain is unloaded, ignoring errors from
						// that, and null is returned. safeInstance stays null, so a later access
						// tries again.
						if (this.notificationDomain != null)
						{
							try
							{
								AppDomain.Unload(this.notificationDomain);
							}
							catch {}
							this.notificationDomain = null;
						}
						return null;
					}
				}

				return this.safeInstance;
			}
		}

		private void notificationDomain_DomainUnload(object sender, EventArgs e)
		{
			this.safeInstance = null;
		}

		/// <summary>
		/// Loads saved settings before Init, so a new instance starts from the persisted state.
		/// </summary>
		private NotificationService() 
		{
			base.LoadSettings();
			Init();
		}
		
		/// <summary>
		/// Retrieves singleton instance of the notification service running on the primary app domain.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static NotificationService GetInstance()
		{		
			// The Synchronized attribute locks the whole static method, so two threads can't both
			// create StaticInstance.
			if( StaticInstance == null )
			{
				StaticInstance = new NotificationService();
			}
			
			// Returns the copy from the separate domain when it could be created, otherwise the
			// local singleton.
			return StaticInstance.SafeInstance ?? StaticInstance;
		}

        public void SendSms(string recipient, string message)
        {
            try
            {
                SmsMessage smsMessage = new SmsMessage(recipient, message);

                smsMessage.Send();
            }
            catch (SmsException e)
            {
                // SMS failures are logged at debug level and rethrown, so callers still see the
                // SmsException.
                EventLog.LogDebug(this, "Notification SMS", string.Format("Failed to send SMS: {0}", e.Message));
                throw;
            }
        }

        /// <summary>
        /// Sends the email to the MailRecipients specified
        /// </summary>
        /// <param name="message"></param>
        /// <param name="mailRecipients"></param>
        public void SendEmail(MailRecipients mailRecipients, MailContent message)
		{
            // Builds a server from the saved mail settings. In support mode the server, sender and
            // recipients are all replaced, so nothing reaches the configured recipients.
            MailServer mailServer = MailServer.CreateInstanceUsingSavedSettings();

            if (BasicPreferences.SupportMode)
            {
                mailServer.FromAddress.EmailAddress = BasicPreferences.SupportEmail;
                mailServer.ConnectionType = ConnectionType.SMTP;
                mailServer.ServerName = "smtp.example";
                mailServer.ServerPort = 25;
                mailServer.Username = "";
                mailServer.Password = "";
                mailRecipients = new MailRecipients(new[] { new MailAddress(BasicPreferences.SupportEmail) });
            }

            // OAuth2 tokens are read before and after Connect to detect whether connecting
            // refreshed them.
            var lastAcessToken = mailServer.OAuth2Credentials != null ? mailServer.OAuth2Credentials.AccessToken : "";
            var lastRefreshToken = mailServer.OAuth2Credentials != null ? mailServer.OAuth2Credentials.RefreshToken : "";
            mailServer.Connect();
            var acessToken = mailServer.OAuth2Credentials != null ? mailServer.OAuth2Credentials.AccessToken : "";
            var refreshToken = mailServer.OAuth2Credentials != null ? mailServer.OAuth2Credentials.RefreshToken : "";

            //Only save settings if they were updated
            bool saveSettings = !string.IsNullOrEmpty(acessToken) && (lastAcessToken != acessToken);
            // Settings are saved only when a non-empty token differs from its earlier value. For
            // example, access token "" before and "x" after leads to a save, while "x" before and
            // "x" after does not.
            saveSettings = saveSettings || (!string.IsNullOrEmpty(refreshToken) && (lastRefreshToken != refreshToken));
            if (saveSettings)
            {
                mailServer.SaveSettings();
            }

            mailServer.SendMail(message, mailRecipients);
			mailServer.Disconnect();
		}

		public void SendEmail(MailRecipients mailRecipients, string subject, string plainTextBody, string htmlBody, string[] attachments)
		{
            // The HTML body is run through HTMLLineBreaker the same way SendToMailRecipients does
            // it, but no inline image base path is set here.
            MailContent message = new MailContent {
                Subject = subject, PlainTextBody = plainTextBody, HTMLBody = HTMLLineBreaker.BreakDocument(htmlBody, 400), FileAttachments = new ArrayList(attachments)
            };

			this.SendEmail(mailRecipients, message);
		}

		public void NetSend(NetSendAddressKeysList netSendAddressKeysList, string subject, string body)
		{
			if(!BasicPreferences.SupportMode && netSendAddressKeysList != null)
			{
				netSendAddressKeysList.GetNetSendLibrary().SendMessage(subject, body);
			}
		}

		public void PerformPrint(PrinterAddressKeysList printerAddressKeysList, string htmlContent)
        {
		    if (BasicPreferences.SupportMode || printerAddressKeysList == null) return;

		    string output;
		    string error;
		    string returnCode;
		    // The output, error and return code from this check are discarded; only the boolean
		    // picks the printing path.
		    bool serviceRunningViaCPAU = StartProcess.PerformRunViaCPAU(out output, out error, out returnCode);
		    if (serviceRunningViaCPAU)
		    {
		        // On the first path, the names from GetRecipientStrings are handed to IEPrinter;
		        // otherwise the list's own printing library prints the HTML.
		        var names = printerAddressKeysList.GetRecipientStrings();
		        IEPrinter.PrintHtmlContent(names, htmlContent);
		    }
		    else
		        printerAddressKeysList.GetPrintingLibrary().PrintHtml(htmlContent);
	    }

		public void SaveFile(string filename, FileNotificationDestination dest, string content)
		{
			// Returns without writing anything in support mode or when the file name, destination
			// or destination folder is missing.
			if(BasicPreferences.SupportMode || string.IsNullOrEmpty(filename) || null == dest || string.IsNullOrEmpty(dest.Address))
				return;

            try
            {
                string ext = string.Empty;
                string resources = string.Empty;
                if (FileNotificationType.HTML == dest.FileType)
                {
                    ext = ".htm";
                    resources = String.Format("{0}_files", filename);
                    // Rewrites "../imgs" references to point at a sibling folder. For filename
                    // "Daily", HTML is saved as Daily.htm and image paths become
                    // "Daily_files/...".
                    content = content.Replace("../imgs", resources);

                }
                else
                {
                    ext = ".txt";
                }
                string destDir = dest.Address;
                // A trailing backslash is added so the folder, name and extension join correctly.
                // For example, "D:\out" plus "Daily" plus ".htm" gives "D:\out\Daily.htm".
                if (!destDir.EndsWith(@"\"))
                    destDir = destDir + @"\";

                string destination = String.Format(@"{0}{1}{2}", destDir, filename, ext);
                // File.CreateText overwrites an existing file of the same name.
                using (StreamWriter sw = File.CreateText(destination))
                {
                    sw.Write(content);
                }
                if (FileNotificationType.HTML == dest.FileType)
                {
                    WelmeVio.Traverser.Path reports = WelmeVio.Traverser.Path.FromString(BasicPreferences.GetInstance().ReportsPath);
                    // Copies every file from the imgs folder under the parent of the reports path
                    // into the "<filename>_files" folder, overwriting existing copies, so the
                    // rewritten links resolve.
                    string imageSource = String.Format(@"{0}\imgs", reports.Parent.LogicalPath);
                    string imageDest = String.Format(@"{0}{1}", destDir, resources);
                    Directory.CreateDirectory(imageDest);
                    string[] images = Directory.GetFiles(imageSource);
                    foreach (string imagePath in images)
                    {
                        string filenameOnly = System.IO.Path.GetFileName(imagePath);
                        string dst = String.Format(@"{0}\{1}", imageDest, filenameOnly);
                        File.Copy(imagePath, dst, true);
                    }
                }
                EventLog.LogEvent(EventLevel.Debug, "Notification", string.Format(lsSaveFile, dest.FileType.ToString()), destination);
            }
            catch (Win32Exception exc)
            {
                EventLog.LogError(ErrorLevel.Medium, "Notification", exc.ErrorCode.ToString(), string.Format(lsSaveFile, dest.FileType.ToString()), exc.Message);
            }
            catch (Exception exc)
            {
                EventLog.LogError(ErrorLevel.Medium, "Notification", "0", string.Format(lsSaveFile, dest.FileType.ToString()), exc.Message);
            }
        }

		protected override void Cleanup()
		{
			try
			{
				// Errors while disposing the copy or unloading the domain are swallowed. The
				// finally block makes sure base.Cleanup still runs.
				if (this.notificationDomain != null) 
				{
					try
					{
						if(this.safeInstance != null)
						{
							this.safeInstance.Dispose();
							this.safeInstance = null;
						}

						AppDomain.Unload(this.notificationDomain);
					}
					catch {}
				}
			}
			finally
			{
				base.Cleanup();
			}
		}

		#region Overrides

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			Init();
		}

		#endregion

		private void Init()
		{

		}
	}
}
