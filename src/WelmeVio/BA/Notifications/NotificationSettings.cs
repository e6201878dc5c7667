/*
 * Abstract base for a configured notification, holding its recipient list, raw subject and
 * message, and a send time. Subject and Message return text after passing it through the
 * TranslateRequested event, so placeholders can be replaced by whatever handler is subscribed.
 * Subclasses decide when a notification applies to a job and how it is sent. IsTimeInDateRange
 * gives them a shared check for whether a daily send time falls in a window.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Drawing;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Collections;
using WelmeVio.Settings;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// Summary description for NotificationSettings.
	/// </summary>
	[Serializable, ClassSetting(ClassSectionType.Performance)]
	public abstract class NotificationSettings : Notification, IExecutionDictionaryConsumer
	{
		#region Settings

		/// <summary>
		/// A polymorphic list whose KeysListType also selects the icon in GetImage.
		/// </summary>
		[Setting]
		public KeysListAncestor Recipients;

		[Setting]
		private string subject;

		[Setting]
		private string message;

		[Setting]
		public TimeSpan Time;

		#endregion

		abstract public NotificationType NotificationType { get; }

		abstract public bool ShouldRunForJobBetween(BackupJob job, DateTime afterThisTime, DateTime beforeThisTime);
		abstract public bool Send(BackupJob job);

		#region IB_BackupJobsNotification Members

		public NotificationSettings(NotificationSettings copy)
		{
			// Recipients is copied as a reference, so the copy and the template share one keys
			// list object.
			this.Recipients = copy.Recipients;
			this.subject = copy.subject;
			this.message = copy.message;
		}

		public string Subject
		{
			get
            {
                return this.RequestTranslate(this.subject);
            }
			set 
			{
				this.subject = value;
			}
		}

		public string Message
		{
            get
            {
                return this.RequestTranslate(this.message);
            }
            set 
			{
				this.message = value;
			}
		}

        /// <summary>
        /// Write-only setter that copies the defaults into the raw fields, bypassing translation.
        /// </summary>
        public NotificationDefault DefaultText
        {
            set
            {
                this.subject = value.DefaultSubject;
                this.message = value.DefaultMessage;
            }
        }

        #endregion

		public NotificationSettings()
		{

		}

		public Image GetImage(int size)
		{
            // Resource names depend on size. For example, size 16 loads
            // "...NotificationImages16.NotificationImages16" and looks up the entry named after
            // KeysListType, such as "Email"; the method returns null if that entry is not an
            // Image.
            ResourceManager resMgr = new ResourceManager("WelmeVio.BA.Notifications.Images.NotificationImages" + size.ToString() + ".NotificationImages" + size.ToString(), this.GetType().Assembly);
			return (resMgr.GetObject(this.Recipients.KeysListType.ToString()) as Image);
		}

        protected static bool IsTimeInDateRange(TimeSpan sendAtTime, DateTime afterThisTime, DateTime beforeThisTime)
        {
            // The window is (after, before], with the end included and the start excluded; an
            // empty or reversed window never matches.
            if (afterThisTime >= beforeThisTime)
                return false;

            if (afterThisTime.Date == beforeThisTime.Date)
            {
                return sendAtTime > afterThisTime.TimeOfDay && sendAtTime <= beforeThisTime.TimeOfDay;
            }
            else if (afterThisTime.Date.AddDays(1) == beforeThisTime.Date)
            {
                // When the window crosses midnight, a time matches if it is after the start or up
                // to the end. For example, 23:00 to 01:00 the next day matches a send time of
                // 00:30 because 00:30 <= 01:00.
                return sendAtTime > afterThisTime.TimeOfDay || sendAtTime <= beforeThisTime.TimeOfDay;
            }

            // A window of two days or more contains every time of day, so it always matches.
            return true;
        }

        #region Serialization

        public NotificationSettings(SerializationInfo info, StreamingContext context) : base(info, context) {}

        #endregion

        #region Events

        [field: NonSerialized()]
        public event ExecutionDictionaryTranslateRequestedEventHandler TranslateRequested;

        protected string RequestTranslate(string textToTranslate, params string[] ignoreKeys)
        {
            ExecutionDictionaryTranslateRequestedEventArgs args = new ExecutionDictionaryTranslateRequestedEventArgs(textToTranslate, ignoreKeys);
            // Handlers fill args.TranslatedText, and that value is returned as the resulting text.
            IDesign.Helpers.EventsHelper.UnsafeFire(this.TranslateRequested, this, args);
            return args.TranslatedText;
        }

        #endregion
    }
}
