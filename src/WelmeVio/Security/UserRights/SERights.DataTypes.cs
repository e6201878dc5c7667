using System;
using System.Linq;
using System.Threading.Tasks;

namespace WelmeVio.Security.UserRights
{
    /// <summary>
    /// Holds the account right and privilege names as the strings Windows uses for them. The fields
    /// are static and not readonly, so any code can reassign them.
    /// </summary>
    [Serializable]
    public class SERights
    {
		public SERights()
		{
		}

		/// <summary>
		/// SeAssignPrimaryTokenPrivilege lets a process replace the primary token of a child
		/// process.
		/// </summary>
		public static string ReplaceProcessLevelToken = "SeAssignPrimaryTokenPrivilege";

		//SeIncreaseQuotaPrivilege - Adjust memory quotas for a process - Allows a process that has access to a second process to increase the processor quota assigned to the second process - This privilege is useful for system tuning, but it can be misused

		public static string AdjustMemoryQuotas = "SeIncreaseQuotaPrivilege";

		//SeAuditPrivilege - Generate security audits - Allows a process to generate audit log entries

		public static string GenerateSecurityAudits = "SeAuditPrivilege";

		//SeChangeNotifyPrivilege - Bypass traverse checking - Allows a user to change directories and access files and subdirectories even if the user has no permission to access the parent directory - Has no effect on directory listing

		public static string BypassTraverseChecking = "SeChangeNotifyPrivilege";

		// SeNetworkLogonRight - Access this computer from the network - Allows a user to connect to the computer over the network

		public static string AccessFromNetwork = "SeNetworkLogonRight";

		// LogonAsBatch - Log on as a batch job - Allows a user to log on by using a batch-queue tool, such as the Task Scheduler service

		public static string LogonAsBatch = "SeBatchLogonRight";

		/// <summary>
		/// SeServiceLogonRight lets an account log on as a service.
		/// </summary>
		public static string LogonAsService = "SeServiceLogonRight";

		// SeInteractiveLogonRight - Allow log on locally - Allows a user to log on at the computer's keyboard - For an Active Directory object, users who can log on locally can log on directly to a domain controller

		public static string LogonLocally = "SeInteractiveLogonRight";
	}
}
