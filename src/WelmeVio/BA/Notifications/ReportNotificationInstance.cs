/*
 * A report notification for one backup execution. It copies a template, stores the execution's
 * report, and registers the execution, its runtime instance, an optional linked medium, the report
 * and itself with a new ExecutionDictionary. Send passes itself to the Recipients list.
 * MailRecipientsReportNotificationInstance overrides Send.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.GlobalSelections.Email;
using WelmeVio.Collections;
using WelmeVio.Settings;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// ReportNotificationInstance is an actual possible report for a backup execution.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Performance)]
	public class ReportNotificationInstance : ReportNotificationSettings
	{
		#region Constructors

		public ReportNotificationInstance(ReportNotificationSettings template, BackupJobExecution execution) : base(template)
		{
			this.report = execution.BackupReport;
			
			// create dictionary
			ExecutionDictionary dict = new ExecutionDictionary();
			dict.RegisterDictionaryClient(execution, true);
			dict.RegisterDictionaryClient(execution.RuntimeInstance, true);
            // The null-conditional operator lets a missing RuntimeInstance skip the medium rather
            // than throw here.
            if (execution.RuntimeInstance?.LinkedGenericMedium != null)
            {
                dict.RegisterDictionaryClient(execution.RuntimeInstance.LinkedGenericMedium, true);
            }
			dict.RegisterDictionaryClient(execution.BackupReport, true);
			dict.RegisterDictionaryClient(this);
		}

		/// <summary>
		/// Virtual so a subclass can send to recipients other than the keys list.
		/// </summary>
		public virtual void Send()
		{
			this.Recipients.Send(this);
		}
	
		#endregion						 

        #region Serialization

        public ReportNotificationInstance(SerializationInfo info, StreamingContext context) : base(info, context) {}

        #endregion
    }
}
