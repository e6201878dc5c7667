/*
 * A reminder built from a template for one job and runtime instance. The constructor copies the
 * template and registers the job, the bound instance, its linked medium when there is one, and the
 * reminder itself with a new ExecutionDictionary. Send delivers through the copied Recipients
 * list.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.GlobalSelections.Email;
using WelmeVio.Collections;
using WelmeVio.Settings;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// ReminderNotificationInstance is an actual reminder for a backup execution.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Performance)]
	public class ReminderNotificationInstance : ReminderNotificationSettings
	{
		#region Constructors

		public ReminderNotificationInstance(ReminderNotificationSettings template, BackupJob job, RuntimeInstance boundInstance) : base(template)
		{
			// create dictionary
			ExecutionDictionary dict = new ExecutionDictionary();
			dict.RegisterDictionaryClient(job, true);
			dict.RegisterDictionaryClient(boundInstance, true);
            if (boundInstance.LinkedGenericMedium != null)
            {
                dict.RegisterDictionaryClient(boundInstance.LinkedGenericMedium, true);
            }
			// The reminder is registered last, and it is the only client registered without the
			// true flag.
			dict.RegisterDictionaryClient(this);
		}

		#endregion

		#region IB_BackupJobsNotification Members

		/// <summary>
		/// The job argument is not used; the reminder always reports success unless Recipients.Send
		/// throws.
		/// </summary>
		public override bool Send(BackupJob job)
		{
			this.Recipients.Send(this);
			return true;
		}

		#endregion

        #region Serialization

        public ReminderNotificationInstance(SerializationInfo info, StreamingContext context) : base(info, context) {}

        #endregion
	}
}
