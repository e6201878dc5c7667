/*
 * Defines the API form of a backup condition and maps the reporting-layer condition onto it field
 * by field.
 */
using System.ComponentModel;
using ServiceStack.Api.Swagger;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Severity keeps its enum type here, whereas activity status and progress type are sent as
	/// strings.
	/// </summary>
	public class BackupCondition
	{
		/// <summary>
		/// Severity of the backup condition.
		/// </summary>
		[ApiAllowableValues("Severity", typeof(BackupConditionSeverity))]
		[Description("Backup condition severity")]
		public BackupConditionSeverity Severity { get; set; }

		/// <summary>
		/// Code associated with backup condition.
		/// </summary>
		[Description("Backup condition code")]
		public int Code { get; set; }

		/// <summary>
		/// Description of the condition.
		/// </summary>
		[Description("Backup condition description")]
		public string Description { get; set; }

		/// <summary>
		/// Additional information.
		/// </summary>
		[Description("Backup condition additional info")]
		public string AdditionalInfo { get; set; }

		/// <summary>
		/// URL to more information about the condition.
		/// </summary>
		[Description("Backup condition knowledge base URL")]
		public string Url { get; set; }
	}

	public static class BackupConditionHelper
	{

		/// <summary>
		/// Code is cast to its integer value and URL becomes Url; cond is dereferenced without a
		/// check, so a null argument throws NullReferenceException.
		/// </summary>
		public static BackupCondition MkBackupCondition(BackupReporting.BackupCondition cond)
		{
			return new BackupCondition
			{
				Severity=cond.Severity,
				Code=(int)cond.Code,
				Description=cond.Description,
				AdditionalInfo=cond.AdditionalInfo,
				Url=cond.URL,
			};
		}

	}

}
