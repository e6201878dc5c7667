/*
 * Declares LangEnum, a ulong-backed enum of 766 members numbered 0 to 765 without gaps, each
 * pairing a name with one English user-interface text in a Description attribute. The texts range
 * from single-word status labels, column headers and button captions to error explanations,
 * licensing and trial notices and setup steps. Some are composite format strings with {0}, {1} or
 * {2}, and some embed HTML tags, so the code showing them must supply the arguments and decide how
 * markup is rendered. Links between members, such as title and message pairs, singular and plural
 * variants or a status with its _ErrMsg text, exist only through names and numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Globalization;

namespace WelmeVio.BA.WebServices {
	#region LangEnum


	/// <summary>
	/// Values are explicit and stored as ulong, though only 0 to 765 are used. Every integer in
	/// that range names exactly one member, so Enum.IsDefined on a cast number is true for 0
	/// through 765 and false for anything larger. Because each value is written out, moving a line
	/// keeps its number. Giving two members the same value would make them aliases, and ToString
	/// would then report only one of the two names.
	/// </summary>
	[LocalizedSetting]
	public enum LangEnum : ulong {

		#region PrineRex Enum

		/// <summary>
		/// Zero is default(LangEnum), so an unassigned field, a new array slot or the out value of
		/// a failed Enum.TryParse all land on this member and show this text. A zero received from
		/// a cast cannot be told apart from an intended choice of it.
		/// </summary>
		[Description("There was a problem fetching system info for the selected computer.")]
		TabEvents_Alert_Success = 0,

		[Description("Please check if the service is running.")]
		TabEvents_Alert_Failure = 1,

		/// <summary>
		/// Computers (2) and Sites (82) are far apart in value, so members are not grouped
		/// numerically by subject. A range test by value only fits where a run of same-prefix names
		/// is contiguous, as with EngineName_ or Grid_Docked_.
		/// </summary>
		[Description("Computers")]
		Computers = 2,

		[Description("Alerts")]
		Alerts = 3,

		[Description("Site Alerts")]
		Site_Alerts = 4,

		/// <summary>
		/// Same text as BackupJobs_Col_Disabled (133). The two are separate members, so editing one
		/// text leaves the other unchanged.
		/// </summary>
		[Description("Disabled")]
		Disabled = 5,

		/// <summary>
		/// Text equals NotAvailable (626) exactly and differs from License_NotInstalled (579) only
		/// in the capital A. An ordinal string comparison treats the latter as a different text.
		/// </summary>
		[Description("Not available")]
		Msg_nextBackupWithJobInput = 6,

		/// <summary>
		/// The seven EngineName_ members form an unbroken run from 7 to 13, so a test 7 &lt;= v
		/// &amp;&amp; v &lt;= 13 selects exactly them. An engine name added at the end of the enum
		/// would fall outside that range.
		/// </summary>
		[Description("File Archiving")]
		EngineName_File_Archiving = 7,

		[Description("Cloud Backup")]
		EngineName_CloudCity = 8,

		[Description("File Protection")]
		EngineName_File_Protection = 9,

		[Description("System Protection")]
		EngineName_System_Protection = 10,

		[Description("Exchange Mailbox Protection")]
		EngineName_Exchange_Mailbox_Protection = 11,

		[Description("SQL Server Protection")]
		EngineName_SQL_Server_Protection = 12,

		[Description("Legacy System Protection")]
		EngineName_Legacy_System_Protection = 13,

		/// <summary>
		/// StatusText_ members run from 14 to 20. Success, the two warning levels, errors,
		/// cancelled and skipped come first; the case at 20 is the only one describing a job with
		/// no schedule rather than an outcome.
		/// </summary>
		[Description("Success")]
		StatusText_Success = 14,

		[Description("Errors")]
		StatusText_Errors = 15,

		[Description("Minor warnings")]
		StatusText_Minor_Warnings = 16,

		[Description("Major warnings")]
		StatusText_Major_Warnings = 17,

		/// <summary>
		/// Same text as DiagStat_Cancelled (322). A wording change must be made on each member
		/// separately.
		/// </summary>
		[Description("Cancelled")]
		StatusText_Cancelled = 18,

		[Description("Skipped")]
		StatusText_Skipped = 19,

		[Description("No Scheduled job")]
		StatusText_No_Scheduled_Job = 20,

		/// <summary>
		/// Reads "Not running" with a lowercase r, while BackupJobs_Tpl, BackupJobs_Not_Run and
		/// Msg_Not_Running capitalise it. Ordinal comparison treats these as different strings.
		/// </summary>
		[Description("Not running")]
		OverallStatus_Not_Run = 21,

		/// <summary>
		/// ShowJobMOnitor_ members hold values 22 to 25 and 30 to 33. Values 26 to 29 between them
		/// are timing labels without that prefix, so the prefixed members are not one value range.
		/// </summary>
		[Description("Job Monitor")]
		ShowJobMOnitor_Title = 22,

		[Description("Loading...")]
		ShowJobMOnitor_Loading = 23,

		[Description("Last Ran On")]
		ShowJobMOnitor_Last_Ran_On = 24,

		[Description("Started on")]
		ShowJobMOnitor_Started_On = 25,

		[Description("Scheduled Start Time")]
		Scheduled_Start_Time = 26,

		[Description("Finished on")]
		Job_Finished_On = 27,

		[Description("Expected Duration")]
		Expected_Duration = 28,

		[Description("Expected End Time")]
		Expected_Finish_Time = 29,

		[Description("Status")]
		ShowJobMOnitor_Status = 30,

		[Description("Report")]
		ShowJobMOnitor_Report = 31,

		/// <summary>
		/// Has no trailing dots, while BackupJobs_Cancel_Pending (146) and Msg_Cancellation_Pending
		/// (402) end with two. The three are not interchangeable where exact text matters.
		/// </summary>
		[Description("Cancellation pending")]
		ShowJobMOnitor_Cancellation_Pending = 32,

		[Description("Running for")]
		ShowJobMOnitor_Running_For = 33,

		/// <summary>
		/// Spelled ShowJobMonitor_ with a lowercase o, unlike the ShowJobMOnitor_ members before
		/// it. Enum.Parse is case-sensitive unless told to ignore case, so a name built with either
		/// prefix matches only the members spelled that way.
		/// </summary>
		[Description("Activity")]
		ShowJobMonitor_Activity = 34,

		/// <summary>
		/// Same text as Btn_Close (336). These are two members with one wording, and each is
		/// changed separately.
		/// </summary>
		[Description("Close")]
		Button_Close = 35,

		[Description("Checking..")]
		Checking = 36,

		[Description("Iframe support not available")]
		LoadReport_Msg = 37,

		[Description("Report Details")]
		LoadReport_Title = 38,

		[Description("Getting updates..")]
		UpdateMonitor_Getting_Update = 39,

		/// <summary>
		/// Sits inside the BackupJobs_Col_ run, which therefore covers 125 to 141 except this
		/// value. Its text equals Latest_Reports (580).
		/// </summary>
		[Description("Job is in queue")]
		UpdateMonitor_Job_In_Queue = 40,

		[Description("Job is not running")]
		UpdateMonitor_Job_Not_Running = 41,

		[Description("View Report")]
		UpdateMonitor_View_Report = 42,

		/// <summary>
		/// BackupJobs_Tpl, BackupJobs_Not_Run (147) and Msg_Not_Running (403) carry identical text:
		/// three members, one wording.
		/// </summary>
		[Description("Job has never been run")]
		UpdateInfo_Job_Not_Run = 43,

		[Description("Displaying Reports")]
		BacacGrids_Display_Msg = 44,

		[Description("No reports to display")]
		BacacGrids_Empty_Msg = 45,

		[Description("View")]
		BacacGrids_View = 46,

		[Description("View Backup Report")]
		BacacGrids_View_Report = 47,

		[Description("Non-Contactable Machines")]
		Non_Contactable_Machines = 48,

		[Description("Machines with expired PrineRex Trial or Upgrade Protection")]
		Non_Licensed_Machines = 49,

		/// <summary>
		/// Same text as Field_Multisite_Reports (237). Callers holding 50 and 237 get equal strings
		/// from separate entries.
		/// </summary>
		[Description("MultiSite Reports")]
		Multisite_Reports = 50,

		[Description("Connection Status")]
		Connection_Status = 51,

		[Description("Setup MultiSite Manager")]
		Setup_Multisite_Manager = 52,

		[Description("Create MultiSite Administrator")]
		Create_Multisite_Admin = 53,

		[Description("Configure Access")]
		Configure_Access = 54,

		[Description("Current URL")]
		Current_URL = 55,

		[Description("MultiSite Manager")]
		Bread_Crumb_Multisite_Manager = 56,

		[Description("Date")]
		Grid_Col_Date = 57,

		[Description("Label")]
		Grid_Col_Label = 58,

		[Description("Last Contacted")]
		Grid_Col_Last_Contacted = 59,

		[Description("Comment")]
		Grid_Col_Comment = 60,

		[Description("Enabled Jobs")]
		Grid_Col_Enabled_Jobs = 61,

		[Description("Jobs Status")]
		Grid_Col_Job_Status = 62,

		[Description("Trust Certificate")]
		Trust_Certificate = 63,

		/// <summary>
		/// Three placeholders in order: {0} the certificate, {1} the controller and {2} a button
		/// caption. Formatting with a certificate name, a controller name and the Trust_Certificate
		/// text ends the sentence with "selecting the 'Trust Certificate' button." Under
		/// string.Format, supplying fewer than three arguments throws FormatException.
		/// </summary>
		[Description("SSL certificate '{0}' is not trusted by Site Controller '{1}'. You can proceed by selecting the '{2}' button.")]
		Msg_Certificate_Untrusted = 64,

		/// <summary>
		/// Uses {0} and {1} in the same roles as Msg_Certificate_Untrusted, so the first two
		/// arguments of that call can be reused. A third argument would be accepted by
		/// string.Format and ignored.
		/// </summary>
		[Description("SSL certificate '{0}' is now trusted by Site Controller '{1}'")]
		Msg_Cert_Trusted_Success = 65,

		[Description("Using Secure SSL Connections")]
		Msg_Using_SSL = 66,

		/// <summary>
		/// The trailing space after the colon is part of the text, so appending a computer name
		/// directly yields "...: NAME". Trimming the text would join the colon and the name.
		/// </summary>
		[Description("PrineRex remove computer: ")]
		DockedItems_Title1 = 67,

		/// <summary>
		/// Ends with a space after the question mark, so any text concatenated after it stays
		/// separated.
		/// </summary>
		[Description("Are you sure you want to remove this computer? ")]
		DockedItems_Msg1 = 68,

		/// <summary>
		/// Same text as StatusText_Success (14). It is kept as its own member inside the
		/// DockedItems_ title and message pairs 67 to 70.
		/// </summary>
		[Description("Success")]
		DockedItems_Title2 = 69,

		[Description("Computer Successfully removed")]
		DockedItems_Msg2 = 70,

		/// <summary>
		/// Keeps a trailing space after the colon, like DockedItems_Title1, so an appended site
		/// name needs no separator.
		/// </summary>
		[Description("PrineRex remove site: ")]
		DockedItems_Title_Site_Remove = 71,

		/// <summary>
		/// Ends with a space after the question mark, matching DockedItems_Msg1 for the computer
		/// case.
		/// </summary>
		[Description("Are you sure you want to remove this Site? ")]
		DockedItems_Site_Remove_Confirm = 72,

		[Description("Site successfully removed")]
		DockedItems_Site_Removed = 73,

		[Description("Available Computers")]
		Machines_Title = 74,

		[Description("Computer")]
		Machines_Col_Computer = 75,

		/// <summary>
		/// Same text as Field_Hostname (238), but it is a separate member.
		/// </summary>
		[Description("Hostname")]
		Machines_Col_Host = 76,

		[Description("Unable to contact the selected machine.")]
		Machines_Host_Contact_Error = 77,

		/// <summary>
		/// Differs from Machines_Host_Contact_Error (77) only in the final noun, site instead of
		/// machine.
		/// </summary>
		[Description("Unable to contact the selected site.")]
		Sites_Host_Contact_Error = 78,

		[Description("Manage your sites")]
		Sites_Sub_Heading = 79,

		/// <summary>
		/// Paired with Machines_Sub_Heading_All_Sites (81): one text for the selected site and one
		/// for all sites. Alerts_Sub_Heading (120, 121) and the license summary headings (583, 585)
		/// follow the same two-variant pattern.
		/// </summary>
		[Description("Manage PrineRex installations on the (currently) selected site")]
		Machines_Sub_Heading = 80,

		[Description("PrineRex installations across all sites")]
		Machines_Sub_Heading_All_Sites = 81,

		[Description("Sites")]
		Sites = 82,

		[Description("Downloaded Version")]
		Available_Downloaded_Version = 83,

		[Description("All Sites")]
		All_Sites = 84,

		[Description("Manage Site")]
		Manage_Site = 85,

		[Description("Site")]
		Site = 86,

		[Description("Multisite")]
		Multisite = 87,

		[Description("Local Site")]
		Local_Site = 88,

		[Description("Pending Registrations")]
		Provisional_Sites = 89,

		[Description("Approve / Reject")]
		Approve_Reject = 90,

		[Description("Approve this site")]
		Approve_Site = 91,

		[Description("Reject this site")]
		Reject_Site = 92,

		/// <summary>
		/// Grid_Col_ members fall in three runs, 57–62, 93–98 and 101–102, with other members
		/// between them. No single value range selects them.
		/// </summary>
		[Description("Managed Computers")]
		Grid_Col_NumberOfComputers = 93,

		[Description("Computers With Job Errors")]
		Grid_Col_ComputersStatus = 94,

		[Description("Site Controller")]
		Grid_Col_SCN = 95,

		[Description("Action")]
		Grid_Col_Action = 96,

		[Description("Unreachable Computers")]
		Grid_Col_Unreachable_Computers = 97,

		[Description("Unlicensed Computers")]
		Grid_Col_Unlicensed_Computers = 98,

		[Description("Site Name")]
		SiteName = 99,

		/// <summary>
		/// Same text as BCRemain_BackupCare (681). Tooltip_Upgrade_Protection (332) starts in
		/// lowercase and reads as a continuation when placed after a label like this one.
		/// </summary>
		[Description("Upgrade Protection")]
		Upgrade_Protection = 100,

		[Description("Valid From")]
		Grid_Col_Valid_From = 101,

		[Description("Valid To")]
		Grid_Col_Valid_To = 102,

		/// <summary>
		/// Grid_Docked_ captions occupy 103 to 117 without a break, so unlike Grid_Col_ they form
		/// one value range.
		/// </summary>
		[Description("Add New")]
		Grid_Docked_Add = 103,

		[Description("Remote Install")]
		Grid_Docked_Install_And_Add = 104,

		[Description("Remote Update")]
		Grid_Docked_Remote_Update = 105,

		[Description("Manage Update")]
		Grid_Docked_Manage_Push = 106,

		[Description("Site Installations")]
		Grid_Docked_Manage_Installations = 107,

		[Description("Download Latest PrineRex")]
		Grid_Docked_Download_Latest = 108,

		[Description("Update Existing Computers")]
		Grid_Docked_Remote_Upgrade = 109,

		[Description("Install to New Computers")]
		Grid_Docked_Remote_Install = 110,

		[Description("Edit")]
		Grid_Docked_Edit = 111,

		[Description("Edit Job")]
		Grid_Docked_Edit_Job = 112,

		[Description("Access")]
		Grid_Docked_Access = 113,

		[Description("Access Site")]
		Grid_Docked_Access_Site = 114,

		[Description("Access Computer")]
		Grid_Docked_Access_Computer = 115,

		[Description("Remove")]
		Grid_Docked_Remove = 116,

		/// <summary>
		/// Same text as RemoteConsoleInstall_Title (382).
		/// </summary>
		[Description("Initiate Remote Session")]
		Grid_Docked_RemoteConnection = 117,

		/// <summary>
		/// Keeps a trailing space, so a value appended after this header needs no separator of its
		/// own.
		/// </summary>
		[Description("Errors/Warnings From Last Backup ")]
		Alerts_Col_Alert_Errors = 118,

		[Description("Last Successful Backup")]
		Alerts_Col_Last_Successful = 119,

		/// <summary>
		/// Ends with a space after "selected site", while its all-sites partner
		/// Alerts_Sub_Heading_All_Sites (121) has none. The two texts therefore differ by one
		/// trailing character besides the wording.
		/// </summary>
		[Description("Alerts requiring urgent attention for the (currently) selected site ")]
		Alerts_Sub_Heading = 120,

		[Description("Alerts requiring urgent attention across all sites")]
		Alerts_Sub_Heading_All_Sites = 121,

		[Description("Errors occured")]
		Alerts_Errors_Heading = 122,

		[Description("Please select at least one machine to upgrade")]
		Select_Machine = 123,

		[Description("Please select at least one machine to add to this Site Controller")]
		Select_Machine_For_Site_Controller = 124,

		/// <summary>
		/// BackupJobs_Col_ captions run from 125 to 141, except Reports (136). Refresh (142)
		/// follows them without the prefix.
		/// </summary>
		[Description("Backup Job")]
		BackupJobs_Col_Job = 125,

		[Description("Engine")]
		BackupJobs_Col_Engine = 126,

		[Description("Destination")]
		BackupJobs_Col_Destination = 127,

		[Description("Rotation Scheme")]
		BackupJobs_Col_Rotation = 128,

		[Description("Last Backup")]
		BackupJobs_Col_Last_Backup = 129,

		[Description("Started")]
		BackupJobs_Col_Started = 130,

		[Description("Duration")]
		BackupJobs_Col_Duration = 131,

		[Description("Next Backup")]
		BackupJobs_Col_Next_Backup = 132,

		/// <summary>
		/// Same text as Disabled (5).
		/// </summary>
		[Description("Disabled")]
		BackupJobs_Col_Disabled = 133,

		[Description("Current Status")]
		BackupJobs_Col_Current_Status = 134,

		[Description("View Reports")]
		BackupJobs_Col_View_Reports = 135,

		[Description("Reports")]
		Reports = 136,

		[Description("Run Job")]
		BackupJobs_Col_Run_Job = 137,

		[Description("Cancel Job")]
		BackupJobs_Col_Cancel_Job = 138,

		[Description("Launch Job Monitor")]
		BackupJobs_Col_Monitor = 139,

		[Description("Enable Job")]
		BackupJobs_Col_EnableJob = 140,

		[Description("Disable Job")]
		BackupJobs_Col_DisableJob = 141,

		[Description("Refresh")]
		Refresh = 142,

		[Description("Not Running")]
		BackupJobs_Tpl = 143,

		[Description("Error: Please try to run this Job later.")]
		BackupJobs_Alert = 144,

		[Description("Cancelling..")]
		BackupJobs_Cancel = 145,

		/// <summary>
		/// Same text as Msg_Cancellation_Pending (402).
		/// </summary>
		[Description("Cancellation pending..")]
		BackupJobs_Cancel_Pending = 146,

		[Description("Not Running")]
		BackupJobs_Not_Run = 147,

		[Description("Please Wait")]
		BackupJobs_Wait = 148,

		[Description("Server Error while expecting an all job execution update")]
		BackupJobs_Failure = 149,

		/// <summary>
		/// Same text as Msg_Request_Failed_Cache (404). BacacViewUpdater_Failure2 matches
		/// Msg_Request_Failed_Cache_Parent (405) in the same way. Each pair is two independent
		/// members.
		/// </summary>
		[Description("Server Error while updating Job Execution cache for non active jobs..")]
		BacacViewUpdater_Failure1 = 150,

		[Description("Server Error while updating Job Execution cache..")]
		BacacViewUpdater_Failure2 = 151,

		/// <summary>
		/// ContactSupport_Success, _Cancel and _Failed (152–154) describe how the last request
		/// ended. _Progress and _Cancel_Progress (155, 157) describe a request still in flight, so
		/// one is picked per state.
		/// </summary>
		[Description("Last support request was sent successfully")]
		ContactSupport_Success = 152,

		[Description("Last support request was cancelled")]
		ContactSupport_Cancel = 153,

		[Description("Last support request could not be sent")]
		ContactSupport_Failed = 154,

		[Description("We are sending your support request...")]
		ContactSupport_Progress = 155,

		[Description("Cancel Request")]
		ContactSupport_Cancel_Button = 156,

		[Description("Cancelling your request, please wait..")]
		ContactSupport_Cancel_Progress = 157,

		[Description("Support request is marked for cancellation. Please note that request may already have been processed.")]
		ContactSupport_Cancel_Queued = 158,

		[Description("Failed to send support request. Please try again.")]
		ContactSupport_Request_Failed = 159,

		[Description("Contact PrineRex support")]
		ContactSupport_Form_Title = 160,

		/// <summary>
		/// Keeps a trailing space after the question mark, as DockedItems_Msg1 does.
		/// </summary>
		[Description("Are you sure you want to cancel this request? ")]
		ContactSupport_Confirm_Cancel = 161,

		[Description("Edit Computer")]
		Edit_Computer_Title = 162,

		[Description("Edit Computer Details")]
		Edit_Computer_Title_1 = 163,

		[Description("Add New Computer")]
		Add_Computer_Title = 164,

		[Description("Enter details of the PrineRex computer you wish to manage")]
		Add_Computer_Sub_Title = 165,

		[Description("Install PrineRex on Remote Computers")]
		Install_And_Add_Computer_Title = 166,

		[Description("e.g. server-one.local or 192.168.0.1")]
		Enter_Another_Hostname_IP = 167,

		/// <summary>
		/// The doubled backslash is a C# escape, so the displayed hint contains one backslash
		/// between the domain part and the user name.
		/// </summary>
		[Description("e.g. domain.local\\user.name")]
		Example_Domain_And_User = 168,

		[Description("Remote Computer Installation Status")]
		Remote_Computer_Installation_Status = 169,

		[Description("Update PrineRex Installations")]
		Update_Computer_Title = 170,

		[Description("Register to MultiSite Manager")]
		Add_Site_Title = 171,

		[Description("Enter details of the MultiSite Manager you wish to register this site to")]
		Add_Site_Sub_Title = 172,

		[Description("Login to MultiSite Manager")]
		Login_Multisite_Manager = 173,

		[Description("List registrations")]
		Deregister_Site_Title = 174,

		[Description("Review registrations and Deregister from MultiSite Manager/s")]
		Deregister_Site_Title_1 = 175,

		[Description("Edit Site")]
		Edit_Site_Title = 176,

		[Description("Edit Site Details")]
		Edit_Site_Detail_Title = 177,

		[Description("Remote Upgrade Installed Version")]
		Upgrade_Installation_Title = 178,

		[Description("Manage Update Version")]
		Update_Push_Title = 179,

		/// <summary>
		/// Title for the pair Msg_No_Dot_Net_On_Remote_Machine (272) and Msg_Install_Dot_Net_First
		/// (273), which read as a problem followed by its remedy.
		/// </summary>
		[Description("No .NET on Remote Machine")]
		No_Dot_Net_Title = 180,

		[Description("No data to display")]
		No_Data = 181,

		/// <summary>
		/// Title paired with Msg_No_Downloaded_Version (184), which gives the full explanation.
		/// </summary>
		[Description("No Downloaded Version")]
		No_Downloaded_Version_Title = 182,

		[Description("Please upgrade the Site Controller to v9.1 or later in order to use the Remote Installation feature.")]
		Upgrade_Site_Controller = 183,

		[Description("The operation cannot proceed as there is no downloaded installation version. Please download the latest version using the version management form.")]
		Msg_No_Downloaded_Version = 184,

		/// <summary>
		/// Msg_Local_Site_Controller_Updating and Msg_Remote_Site_Controller_Updating (185, 186)
		/// differ in the advised action: log back in for the local controller, press refresh for a
		/// remote one.
		/// </summary>
		[Description("The Site Controller that you are logged on to is being updated and will be unavailable while the update takes place. Please wait and log back in to the Site Controller once the update has completed.")]
		Msg_Local_Site_Controller_Updating = 185,

		[Description("The remote Site Controller is being updated and will be unavailable while the update takes place. Please wait and press refresh once the update has completed.")]
		Msg_Remote_Site_Controller_Updating = 186,

		/// <summary>
		/// Pairs with Msg_Licensing_Not_Avail_In_Beta (188) as title and body.
		/// </summary>
		[Description("Beta Version")]
		Beta_Version_Title = 187,

		[Description("Remote License Activation/Deactivation is not available in this Beta build, but will be available when the feature is in full release.")]
		Msg_Licensing_Not_Avail_In_Beta = 188,

		[Description("No results found")]
		Msg_No_Results = 189,

		/// <summary>
		/// Beta_Tag and Beta_Tag_Upper (191) differ only in the case of the first letter. A
		/// case-insensitive match cannot tell them apart.
		/// </summary>
		[Description("beta")]
		Beta_Tag = 190,

		[Description("Beta")]
		Beta_Tag_Upper = 191,

		[Description("Site has been deregistered from MultiSite Manager")]
		Msg_Deregistered = 192,

		/// <summary>
		/// Field_Email and Field_Email_Single_Word (214) are separate captions: a two-word and a
		/// one-word form.
		/// </summary>
		[Description("Email address")]
		Field_Email = 193,

		[Description("Subject")]
		Field_Subject = 194,

		[Description("Message")]
		Field_Message = 195,

		[Description("Send Diagnostics")]
		Field_Send_Diagnostics = 196,

		[Description("Job Name")]
		Field_Job_Name = 197,

		[Description("Disable")]
		Field_Disable = 198,

		[Description("Hostname or IP")]
		Field_Hist_name = 199,

		[Description("Port")]
		Field_Port = 200,

		[Description("Thumbprint")]
		Field_Thumbprint = 201,

		[Description("Display Name")]
		Field_Display_Name = 202,

		[Description("Issuer")]
		Field_Issuer = 203,

		[Description("HTTP Port")]
		Field_Http_Port = 204,

		[Description("Tunnel Port")]
		Field_Tunnel_Port = 205,

		[Description("Username")]
		Field_Username = 206,

		/// <summary>
		/// Has no Field_ prefix, though it sits among the Field_ members 193 to 217. A filter on
		/// name prefix would skip it.
		/// </summary>
		[Description("Case-Sensitive")]
		CaseSensitive = 207,

		[Description("Domain")]
		Field_Domain = 208,

		[Description("Password")]
		Field_Password = 209,

		[Description("New password")]
		Field_New_Password = 210,

		[Description("Confirm Password")]
		Field_Confirm_Password = 211,

		[Description("Use HTTPS")]
		Field_UseHttps = 212,

		[Description("Name")]
		Field_Name = 213,

		[Description("Email")]
		Field_Email_Single_Word = 214,

		[Description("To")]
		Field_To = 215,

		[Description("From")]
		Field_From = 216,

		[Description("One line per address")]
		Field_One_Line_Per_Address = 217,

		[Description("Every day at")]
		Field_Every_Day_At = 218,

		[Description("SMTP Server")]
		Field_SMTP_Server = 219,

		[Description("Connection type")]
		Field_Connection_Type = 220,

		[Description("Test settings and connection type")]
		Field_Test_SMTP_Connection = 221,

		/// <summary>
		/// Like CaseSensitive, Configure_SMTP_Connection lacks the Field_ prefix inside the Field_
		/// run, which continues from 218 to 239.
		/// </summary>
		[Description("Configure SMTP Server")]
		Configure_SMTP_Connection = 222,

		[Description("Activate notification emails")]
		Field_Activate_Notification = 223,

		[Description("Install Version")]
		Field_Install_Version = 224,

		[Description("Installer Path on")]
		Field_Local_Installer_Path = 225,

		[Description("Remote Computer Details")]
		Field_Remote_Computer_Details = 226,

		[Description("Remote Computer Backup User Identity")]
		Field_Remote_BUI = 227,

		[Description("Remote Computer MultiSite Manager Settings")]
		Field_Remote_BACA = 228,

		[Description("Use System Account")]
		Field_Use_System_Account = 229,

		[Description("Open Windows Firewall")]
		Field_Open_Firewall = 230,

		[Description("Enable Remote Console")]
		Field_Enable_Remote = 231,

		[Description("Current Version")]
		Field_Current_Version = 232,

		[Description("Downloaded Version for Local Distribution")]
		Field_Downloaded_Push_Version = 233,

		[Description("Select version to download from vendor.example")]
		Field_Latest_Available = 234,

		[Description("Installed Version")]
		Field_Installed_Version = 235,

		[Description("Push Version")]
		Field_Push_Version = 236,

		[Description("MultiSite Reports")]
		Field_Multisite_Reports = 237,

		[Description("Hostname")]
		Field_Hostname = 238,

		[Description("Terminal Services Gateway")]
		Field_Gateway = 239,

		/// <summary>
		/// {0} takes a version string. With argument V the text becomes "Remote Update not
		/// available for version V".
		/// </summary>
		[Description("Remote Update not available for version {0}")]
		Msg_Remote_Update_Not_Available = 240,

		/// <summary>
		/// NotStarted shares its text with DiagStat_Unknown (318), and Started shares its text with
		/// BackupJobs_Col_Started (130).
		/// </summary>
		[Description("Not Started")]
		NotStarted = 241,

		[Description("Started")]
		Started = 242,

		/// <summary>
		/// Short status labels 243–247 and their long texts 249–253 appear in the same order:
		/// configuring, copying, installing, offline, online. Each long text is at its label's
		/// value plus 6. For example, Msg_Update_Status_Copying (244) pairs with Msg_Update_Copying
		/// (250).
		/// </summary>
		[Description("Configuring")]
		Msg_Update_Status_Configuring = 243,

		[Description("Copying")]
		Msg_Update_Status_Copying = 244,

		[Description("Installing")]
		Msg_Update_Status_Installing = 245,

		[Description("Offline")]
		Msg_Update_Status_Offline = 246,

		[Description("Online")]
		Msg_Update_Status_Online = 247,

		/// <summary>
		/// This member occupies 248, between the short labels and the long texts. That is why the
		/// offset from each label to its long text is 6 rather than 5.
		/// </summary>
		[Description("Failed to send remote update request. Please try again.")]
		Msg_Update_Request_Failed = 248,

		[Description("Configuring files for installation")]
		Msg_Update_Configuring = 249,

		[Description("Transferring installer to remote computer")]
		Msg_Update_Copying = 250,

		[Description("Installing on remote computer")]
		Msg_Update_Installing = 251,

		[Description("Waiting for remote computer's service to restart")]
		Msg_Update_Offline = 252,

		[Description("Remote computer is now online")]
		Msg_Update_Online = 253,

		/// <summary>
		/// Follows the five progress texts. Err_Update_ members 255–263 then give specific causes,
		/// and all of them except 261, 262 and 263 end by advising a manual update.
		/// </summary>
		[Description("Remote update failed. Please update PrineRex manually")]
		Msg_Update_Failed = 254,

		[Description("The BA service on the remote computer did not stop within a reasonable time. Please update PrineRex manually")]
		Err_Update_NotStopped = 255,

		/// <summary>
		/// Err_Update_NotStarted and Err_Update_Monitor2 (258) both add the wait-a-few-minutes
		/// clause, which suits a restart. Err_Update_NotStopped and Err_Update_Monitor concern
		/// stopping and omit it.
		/// </summary>
		[Description("The BA service on the remote computer did not restart within a reasonable time. If the computer does not come back online after a few minutes, please update PrineRex manually")]
		Err_Update_NotStarted = 256,

		[Description("There was a problem with the Site Controller while stopping the BA service. Please update PrineRex manually")]
		Err_Update_Monitor = 257,

		[Description("There was a problem with the Site Controller while starting the BA service. If the computer does not come back online after a few minutes, please update PrineRex manually")]
		Err_Update_Monitor2 = 258,

		[Description("Unknown error while transferring installer to remote computer. Please update PrineRex manually")]
		Err_Update_Copying = 259,

		[Description("Unknown error while executing installer on remote computer. Please update PrineRex manually")]
		Err_Update_Executing = 260,

		[Description("The username or password was invalid")]
		Err_Update_Credentials = 261,

		[Description("The Backup User Identity on the computer being updated is set to 'Local System Login'. MultiSite Manager cannot use this account to update the PrineRex installation. Please specify a Windows account that is an administrator for the computer being updated")]
		Err_Update_CredentialsBUI = 262,

		/// <summary>
		/// {0} names a function in quotes. Formatting with the Grid_Docked_Manage_Push text "Manage
		/// Update" gives "Please use the 'Manage Update' function to download ... again."
		/// </summary>
		[Description("The downloaded version of PrineRex was not found on the Site Controller. Please use the '{0}' function to download PrineRex again.")]
		Err_Update_MSIMissing = 263,

		[Description("Remote Computer Credentials")]
		Msg_Remote_Credentials = 264,

		[Description("Remote Computer Installation Status")]
		Msg_Remote_Installation_Status = 265,

		[Description("Use the PrineRex User Identity of the Site Controller")]
		Use_BUI = 266,

		[Description("Use the following Windows administrator account")]
		Use_Creds = 267,

		/// <summary>
		/// Msg_Checking_Remote_Machine_Status through Msg_Adding_Computer (268–271) list progress
		/// steps in a fixed order: check the machine, install the runtime, install, then add.
		/// </summary>
		[Description("Checking remote machine status")]
		Msg_Checking_Remote_Machine_Status = 268,

		[Description("Installing .NET runtime")]
		Msg_Installing_Dot_Net = 269,

		[Description("Installing PrineRex")]
		Msg_Installing_PrineRex = 270,

		[Description("Adding computer")]
		Msg_Adding_Computer = 271,

		[Description("Microsoft .NET 4.0 runtime is not installed on the remote machine.")]
		Msg_No_Dot_Net_On_Remote_Machine = 272,

		[Description("Please install the .NET 4.0 runtime before installing PrineRex")]
		Msg_Install_Dot_Net_First = 273,

		[Description("The PrineRex service is not running on the remote machine")]
		Msg_BA_Not_Running = 274,

		[Description("PrineRex was installed on the remote machine, but the service is not running")]
		Msg_BA_Installed_Not_Running = 275,

		[Description("The remote machine cannot be located. Please check the machine name is correct.")]
		Msg_Machine_Not_Found = 276,

		/// <summary>
		/// The doubled backslashes in the path are C# escapes, so the shown path contains single
		/// backslashes.
		/// </summary>
		[Description("PowerShell remoting has not been enabled on the remote computer. Please copy the EnableRemoting.cmd file from the Site Controller's PrineRex install directory to the remote computer, then run it on the remote computer with Administrator privileges. You can now re-try the remote installation. The default install directory for PrineRex 10 is 'C:\\Program Files (x86)\\PrineRex v10'.")]
		Msg_Powershell_Not_Enabled = 277,

		[Description("Access was denied to the remote machine. Check the username and password are correct.")]
		Msg_Access_Denied = 278,

		[Description("The administrator share ADMIN$ is not enabled, or is not accessible with the provided credentials, on the remote machine. Remote install cannot continue in this case.")]
		Msg_Admin_Share = 279,

		[Description("There was an issue contacting the requested machine. Please check that the machine name is entered correctly and the remote server is turned on. Also try and connect to the remote machine directly through Windows, to help isolate the issue further.")]
		Msg_Problem_Contacting_Machine = 280,

		/// <summary>
		/// Keeps a trailing space after the colon, so a link appended directly stays separated.
		/// </summary>
		[Description("Click the following link for more information: ")]
		Msg_See_Prerequisites = 281,

		[Description("Unknown Error")]
		Msg_Unknown_Error = 282,

		[Description("The request timed out. Retrying the operation may succeed if the network problem has been resolved.")]
		Msg_Timeout = 283,

		[Description("Security Warning")]
		Title_Security_Warning = 284,

		/// <summary>
		/// The _1 and _2 texts form one warning in two paragraphs. Msg_No_Https_Multisite_Manager_1
		/// and _2 (287, 288) repeat the pattern for the other end of the connection, both under
		/// Title_Security_Warning (284).
		/// </summary>
		[Description("The Site Controller for the current site does not have HTTPS enabled.  If you continue, the username and password will be transmitted as clear text across the Internet.")]
		Msg_No_Https_Configured_1 = 285,

		[Description("It is strongly recommended that you cancel this operation and enable / configure HTTPS on the Site Controller. You can then reconnect it to the MultiSite Manager and proceed with this step.")]
		Msg_No_Https_Configured_2 = 286,

		[Description("The MultiSite Manager does not have HTTPS enabled. If you continue, the username and password will be transmitted as clear text across the Internet.")]
		Msg_No_Https_Multisite_Manager_1 = 287,

		[Description("It is strongly recommended that you cancel this operation and enable / configure HTTPS on the MultiSite Manager.")]
		Msg_No_Https_Multisite_Manager_2 = 288,

		[Description("The computer you are trying to add is already in the list but is installed with an older version of PrineRex. Would you like to remotely upgrade the PrineRex installation?")]
		Msg_Upgrade_Installation = 289,

		[Description("Update to the latest PrineRex version")]
		Msg_Update_Push = 290,

		[Description("Download a new version of PrineRex for local and remote updates")]
		Msg_Update_Download = 291,

		/// <summary>
		/// Msg_Older_Version_Installed, Msg_Up_To_Date_Already_Installed and Msg_Already_Installed
		/// (292–294) cover three outcomes of finding an existing installation. Titles exist only
		/// for the older-version and generic cases (295, 296).
		/// </summary>
		[Description("An older version of PrineRex is already installed on the remote machine. Please add the machine to this site and then update it.")]
		Msg_Older_Version_Installed = 292,

		[Description("An up-to-date version of PrineRex is already installed on the remote machine.")]
		Msg_Up_To_Date_Already_Installed = 293,

		[Description("PrineRex is already installed on the remote machine.")]
		Msg_Already_Installed = 294,

		[Description("Older Version Installed")]
		Older_Version_Installed_Title = 295,

		[Description("Already Installed")]
		Already_Installed_Title = 296,

		[Description("Remote Install Not Supported")]
		Title_Remote_Install_Not_Supported = 297,

		[Description("The site controller for the selected site does not support remote inatallation. Please upgrade the site controller to version 8.0 or later.")]
		Msg_Remote_Install_Not_Supported = 298,

		/// <summary>
		/// Same text as Field_Use_System_Account (229).
		/// </summary>
		[Description("Use System Account")]
		Use_System_Account = 299,

		/// <summary>
		/// Ends with a colon and space, so the error text can be appended directly.
		/// </summary>
		[Description("The following error occurred while enabling remote access to the computer: ")]
		Msg_Remote_Enable_Fail = 300,

		[Description("Accessing the remote computer failed with an unspecified error; this is most likely due to an invalid Windows username or password for the remote computer.")]
		Msg_Remote_Enable_Fail_Creds = 301,

		[Description("Prerequisites")]
		Msg_Prerequisites = 302,

		[Description("for remote install")]
		Msg_For_Remote_Install = 303,

		[Description("Attempt reactivation of key")]
		Msg_Attempt_Reactivation = 304,

		[Description("Use key")]
		Msg_UseKey = 305,

		[Description("Note that remote installation will automatically open the required ports in the remote computer's firewall, and will enable Remote Desktop.")]
		Msg_This_Will_Open_Firewall = 306,

		/// <summary>
		/// The leading asterisk is literal text. Msg_Site_Controller_Same_Time_Update (308) refers
		/// to an asterisk marker with "(*)", so both depend on an asterisk shown next to an item
		/// elsewhere.
		/// </summary>
		[Description("* The Site Controller does not have a local copy of PrineRex to deploy. Use the Manage Update feature to download the latest version of PrineRex, or enter the path of a PrineRex installer that you would like MultiSite Manager to deploy.")]
		Msg_Use_Manage_Update = 307,

		[Description("NOTE: The update of the Site Controller (*) must be completed before you update any other PrineRex computers")]
		Msg_Site_Controller_Same_Time_Update = 308,

		[Description("Site Support")]
		Site_Support = 309,

		[Description("Send")]
		Send = 310,

		[Description("Include")]
		Included = 311,

		[Description("Progress")]
		Progress = 312,

		[Description("Notes")]
		Notes = 313,

		[Description("Succeeded")]
		Succeeded = 314,

		[Description("Last Date Submitted")]
		Last_Request_Date = 315,

		[Description("To submit diagnostics, select the required computers from the list below")]
		Msg_Submit_Diagnostics = 316,

		[Description("Message Details")]
		Message_Details = 317,

		/// <summary>
		/// DiagStat_ members run from 318 to 324 and cover seven diagnostic states.
		/// DiagStat_Unknown displays the same text as NotStarted (241).
		/// </summary>
		[Description("Not Started")]
		DiagStat_Unknown = 318,

		[Description("In Progress")]
		DiagStat_InProgress = 319,

		/// <summary>
		/// Reads "Sent", while Succeeded (314) reads "Succeeded". The two are not substitutes.
		/// </summary>
		[Description("Sent")]
		DiagStat_Succeeded = 320,

		[Description("Failed")]
		DiagStat_Failed = 321,

		[Description("Cancelled")]
		DiagStat_Cancelled = 322,

		[Description("Comms Error")]
		DiagStat_CommsError = 323,

		[Description("Cancelling...")]
		DiagStat_Cancelling = 324,

		[Description("Update the installed version of PrineRex, using the downloaded version, on currently managed machines")]
		Tooltip_Install_Button = 325,

		[Description("Remotely install PrineRex on currently unmanaged machines")]
		Tooltip_Install_Install_Button = 326,

		[Description("Download the latest BA version from vendor.example")]
		Tooltip_Download_Button = 327,

		[Description("Close this window")]
		Tooltip_Close_Button = 328,

		[Description("Due to Windows security, IP addresses will only work within the same subnet. For cross-subnet cases, please use the machine's hostname")]
		Tooltip_Subnet_Warning = 329,

		/// <summary>
		/// Tooltip_Multisite_Manager_Asterisk and Tooltip_Site_Controller_Asterisk (331) hold the
		/// same texts as Bread_Crumb_Multisite_Manager (56) and Grid_Col_SCN (95).
		/// </summary>
		[Description("MultiSite Manager")]
		Tooltip_Multisite_Manager_Asterisk = 330,

		[Description("Site Controller")]
		Tooltip_Site_Controller_Asterisk = 331,

		/// <summary>
		/// Starts in lowercase with no subject, so it only reads as a sentence when placed after a
		/// label such as the Upgrade_Protection text and a space.
		/// </summary>
		[Description("gives you free upgrades as soon as new versions are released and help from our support team when you need it. Valid Upgrade Protection is required on each installation of PrineRex you intend to use MultiSite Manager for.")]
		Tooltip_Upgrade_Protection = 332,

		[Description("Path to the PrineRex installer on the Site Controller")]
		Tooltip_Path_On_Site_Controller = 333,

		/// <summary>
		/// Btn_ captions run from 334 to 373 except Hide (337), which lacks the prefix.
		/// </summary>
		[Description("Submit")]
		Btn_Submit = 334,

		[Description("Continue")]
		Btn_Continue = 335,

		[Description("Close")]
		Btn_Close = 336,

		[Description("Hide")]
		Hide = 337,

		[Description("Cancel")]
		Btn_Cancel = 338,

		[Description("Modify")]
		Btn_Modify = 339,

		[Description("More")]
		Btn_More = 340,

		[Description("Log in")]
		Btn_Login = 341,

		[Description("Reset Password")]
		Btn_Reset_Pwd = 342,

		[Description("Forgot Password?")]
		Btn_Forgot_Pwd = 343,

		[Description("Deregister")]
		Btn_Deregister = 344,

		[Description("Add Computer")]
		Btn_Add_New_Computer = 345,

		[Description("Update Computer")]
		Btn_Update_Computer = 346,

		[Description("Update Computers")]
		Btn_Update_Computers = 347,

		[Description("Install")]
		Btn_Install_Computer = 348,

		[Description("Install PrineRex")]
		Btn_Install_BA_Computer = 349,

		[Description("Retry Installation")]
		Btn_Install_Retry = 350,

		[Description("Register to MultiSite Manager")]
		Btn_Add_New_Site = 351,

		[Description("Apply changes")]
		Btn_Apply_Changes = 352,

		/// <summary>
		/// Activation captions come in short forms (353, 355, 356) and long forms (357, 358).
		/// Btn_Activate_Now (354) adds a third activation wording.
		/// </summary>
		[Description("Activate")]
		Btn_Activate = 353,

		[Description("Activate Now")]
		Btn_Activate_Now = 354,

		[Description("Deactivate")]
		Btn_Deactivate = 355,

		[Description("Reactivate")]
		Btn_Reactivate = 356,

		[Description("Activate License")]
		Btn_Activate_License = 357,

		[Description("Deactivate License")]
		Btn_Deactivate_License = 358,

		[Description("Alert Notifications")]
		Btn_Notification = 359,

		[Description("Global Email Report")]
		Btn_Global_Email_Report = 360,

		[Description("Site Email Report")]
		Btn_Site_Email_Report = 361,

		[Description("Configure Notifications")]
		Btn_Notification_Configure = 362,

		[Description("Download")]
		Btn_Download = 363,

		[Description("Select Certificate")]
		Btn_Select_Certificate = 364,

		[Description("Add Other Installations to Site")]
		Btn_Provisional_Computers = 365,

		/// <summary>
		/// Renew and Buy each exist with and without "Now", at 366 to 369.
		/// </summary>
		[Description("Renew Now")]
		Btn_Renew_Now = 366,

		[Description("Buy Now")]
		Btn_Buy_Now = 367,

		[Description("Renew")]
		Btn_Renew = 368,

		[Description("Buy")]
		Btn_Buy = 369,

		[Description("Save")]
		Btn_Save = 370,

		[Description("Select")]
		Btn_Select = 371,

		[Description("Add Selected To Site")]
		Btn_Add_Computer_To_Site = 372,

		[Description("Don't show this message again")]
		Btn_Dont_Show_Msg_Again = 373,

		[Description("Job Successfully modified")]
		Job_Edit_Success = 374,

		[Description("Modifying BackupJob")]
		Job_Modify_Title = 375,

		/// <summary>
		/// Covers failing to verify at all. Login_Invalid_Username (377) is the wrong-credentials
		/// case, and MachineForm_401 (384) is worded almost the same, differing in letter case.
		/// </summary>
		[Description("Unable to get your credentials verified. Please try again.")]
		Login_Verify_Error = 376,

		[Description("Invalid Username or password")]
		Login_Invalid_Username = 377,

		[Description("Sign In")]
		Login_Title = 378,

		[Description("Enter your account details")]
		Login_Title_Sub = 379,

		[Description("MultiSite Manager")]
		Login_Win_Title = 380,

		[Description("PrineRex MultiSite Manager")]
		Login_Win_Title_1 = 381,

		[Description("Initiate Remote Session")]
		RemoteConsoleInstall_Title = 382,

		/// <summary>
		/// The MachineForm_ suffixes 500, 401, 404 and 409 match HTTP status codes whose usual
		/// meanings fit the texts: server error, unauthorized, not found and conflict. Each
		/// member's value (383–386) is unrelated to its suffix.
		/// </summary>
		[Description("Unable to contact this computer.")]
		MachineForm_500 = 383,

		[Description("Invalid username or password.")]
		MachineForm_401 = 384,

		[Description("Unable to reach this computer. Please make sure that Hostname is correct and you can ping it.")]
		MachineForm_404 = 385,

		[Description("Could not add computer. This computer is already under MultiSite Manager.")]
		MachineForm_409 = 386,

		[Description("The browser version you are using is not supported by PrineRex MultiSite Manager.  We recommend you upgrade to a compatible browser, such as Google Chrome, Mozilla Firefox or Microsoft Internet Explorer (version 9 or later)")]
		Old_Browser = 387,

		[Description("Select from automatically provisioned PrineRex computers")]
		Msg_Known_Computers_Sub_Title = 388,

		[Description("Some computers are unreachable.")]
		Msg_Machines_Unreachable = 389,

		[Description("Please wait...")]
		Msg_Please_Wait = 390,

		[Description("Please wait while the MultiSite Manager service is restarted.")]
		Msg_Please_Wait_Restart_Service = 391,

		[Description("PrineRex Installation on the target is currently in progress")]
		Msg_Installation_In_Progress = 392,

		[Description("Error")]
		Msg_Error = 393,

		[Description("Info")]
		Msg_Info = 394,

		[Description("Service Error")]
		Msg_Service_Error = 395,

		[Description("Request failed")]
		Msg_Request_Failed = 396,

		/// <summary>
		/// The three no-mail-server texts (397–399) fit three contexts: a refused reset request,
		/// the main configuration notice, and a notice asking an administrator to act.
		/// </summary>
		[Description("Unable to process reset password request. Please complete your email server configuration first.")]
		Msg_No_Mail_Server = 397,

		[Description("Your email server has not been configured. Please complete the email server configuration to enable the password reset feature.")]
		Msg_No_Mail_Server_Main = 398,

		[Description("Your email server has not been configured. Please ask your administrator to complete the email sever configuration so that the notifications feature can work.")]
		Msg_No_Mail_Server_Site_Err = 399,

		/// <summary>
		/// The 24-hour expiry appears here only as wording. The enum holds no value that enforces
		/// it.
		/// </summary>
		[Description("An email has been sent to your email address. Please click on the link in the email to reset your password. This link will expire in 24 hours.")]
		Msg_Account_Reset_Email_Sent = 400,

		[Description("Account password has been updated successfully.")]
		Msg_Account_Reset_Success = 401,

		[Description("Cancellation pending..")]
		Msg_Cancellation_Pending = 402,

		[Description("Not Running")]
		Msg_Not_Running = 403,

		[Description("Server Error while updating Job Execution cache for non active jobs..")]
		Msg_Request_Failed_Cache = 404,

		[Description("Server Error while updating Job Execution cache..")]
		Msg_Request_Failed_Cache_Parent = 405,

		[Description("The computer you are trying to add is already in the list.")]
		Machine_Already_Exist = 406,

		[Description("Activate and configure email reports about the status of all sites")]
		Msg_Email_Notification_Heading = 407,

		[Description("Activate and configure email reports about status of this site")]
		Msg_Email_Notification_Site = 408,

		[Description("The PrineRex remote console uses the Remote Desktop Protocol.")]
		Msg_RDP_Description = 409,

		/// <summary>
		/// The one-hour limit is likewise only wording in this text.
		/// </summary>
		[Description("This RDP file must be used within 1 hour.")]
		Msg_RDP_Expiry = 410,

		[Description("Clicking 'Continue' will download a RDP file, which should be opened to run the remote console.")]
		Msg_RDP_Description_Part2 = 411,

		/// <summary>
		/// A header for Msg_RDP_Important1 to 3 (413–415). The suffixes count from 0, so the header
		/// plus three points make four members.
		/// </summary>
		[Description("IMPORTANT:")]
		Msg_RDP_Important0 = 412,

		[Description("While the RDP setup dialogs will show that the connection will be made to the MultiSite Manager, the credentials required MUST be for the target remote computer.")]
		Msg_RDP_Important1 = 413,

		[Description("For non-server versions of Windows you will need to start the PrineRex console after logging in to the remote desktop.")]
		Msg_RDP_Important2 = 414,

		/// <summary>
		/// The \" escapes give literal double quotes around the two panel names. The &gt; between
		/// them is a plain character that would need encoding if the text were inserted as HTML.
		/// </summary>
		[Description("If you are using MultiSite Manager from another computer you cannot save Windows credentials on the local machine for the server hosting the MultiSite Manager.  Otherwise, the remote session would fail to initiate with a usr/pwd error.  If necessary, go to \"Control Panel\" > \"Credential Manager\" to remove the stored credential.")]
		Msg_RDP_Important3 = 415,

		/// <summary>
		/// Close in meaning to Btn_Dont_Show_Msg_Again (373) but prefixed with an acknowledgment.
		/// They are separate texts.
		/// </summary>
		[Description("I understand. Do not show this message again")]
		Msg_RDP_Do_Not_Show_Again = 416,

		[Description("The passwords don't match")]
		Msg_Passwords_Dont_Match = 417,

		[Description("Not a valid password. Password must not contain any space")]
		Msg_Invalid_Password = 418,

		[Description("Not a valid hostname. Please do not include protocol identifiers, e.g. http://")]
		Msg_Invalid_Hostname = 419,

		[Description("Not a valid windows username. Please do not use an email address")]
		Msg_Invalid_Username = 420,

		[Description("Downloading")]
		Msg_Downloading = 421,

		[Description("Downloaded")]
		Msg_Downloaded = 422,

		[Description("Refreshing")]
		Msg_Refreshing = 423,

		[Description("Download failed")]
		Msg_Download_Failed = 424,

		[Description("If you want to use HTTPS, please make sure that you have a valid SSL Certificate selected.")]
		Msg_Invalid_SSL_Selection = 425,

		[Description("The selected SSL certificate could not be found")]
		Certificate_Not_Found = 426,

		[Description("No SSL certificate selected")]
		No_Valid_Certificate = 427,

		[Description("Internal server error: settings not saved")]
		Settings_Not_Saved = 428,

		[Description("Site has been successfully registered.")]
		Site_Success_Registered = 429,

		[Description("Back to MultiSite Manager")]
		Back_To_BAMM = 430,

		[Description("HTTPS is strongly recommended to create secure connections.")]
		Https_Recommended = 431,

		/// <summary>
		/// V7_Not_Supported has its version fixed in the text, while V8_Not_Supported takes the
		/// cut-off as {0}. With argument V it reads "Versions before V not supported - please
		/// upgrade."
		/// </summary>
		[Description("V7 not supported - please upgrade.")]
		V7_Not_Supported = 432,

		[Description("Versions before {0} not supported - please upgrade.")]
		V8_Not_Supported = 433,

		[Description("Unknown/Unsupported")]
		Unknown_Unsupported = 434,

		[Description("The operation is not supported by the remote machine")]
		Msg_Operation_Not_Supported = 435,

		[Description("Site you are trying to add is already in the list.")]
		Site_Already_Exist = 436,

		[Description("The key you are trying to activate is not a PrineRex MultiSite Manager key.")]
		Activation_BAMM_Wrong_Key = 437,

		/// <summary>
		/// The Msg_RC403 and Msg_RC401 suffixes match HTTP 403 (forbidden) and 401 (unauthorized).
		/// BacacRemoteConsoleErrorHandler_ERROR409 (440) matches 409 (conflict), used here for a
		/// session that already exists.
		/// </summary>
		[Description("Service disabled: Please make sure that remote access is enabled. In PrineRex console on the computer to be accessed, go to View -> MultiSite Manager Setup and check 'Enable remote console access' and 'Open ports in Windows Firewall' and try again.")]
		Msg_RC403 = 438,

		[Description("Unauthorized. This error is generally caused if username/password to access remote PrineRex is no longer valid or you restarted remote PrineRex service while using MultiSite Manager. A force logout and re-login should fix this issue.")]
		Msg_RC401 = 439,

		[Description("A remote session is still running. Would you like to close it and start a new session?")]
		BacacRemoteConsoleErrorHandler_ERROR409 = 440,

		[Description("Close existing remote session?")]
		Msg_Close_Remote_Session_Title = 441,

		[Description("Error initiating a remote console session")]
		Msg_Close_Remote_Session_Error = 442,

		/// <summary>
		/// {0} is an option name in quotes, filled in the same way as Err_Update_MSIMissing (263).
		/// </summary>
		[Description("Before using this feature, you must first use the '{0}' option to download a copy of PrineRex v9.1.0 (or later) to the Site Controller.")]
		Msg_Latest_Version_Not_Available = 443,

		/// <summary>
		/// System-information labels run from 444 to 456, but Selected_Certificate (452) sits among
		/// them between Is_Server and Is_Core_Only.
		/// </summary>
		[Description("PrineRex Version")]
		PrineRex_Version = 444,

		[Description("PrineRex Build Number")]
		PrineRex_Internal_Version = 445,

		[Description("Windows Version")]
		Windows_Version = 446,

		[Description("Major Version")]
		Major_Version = 447,

		[Description("Minor Version")]
		Minor_Version = 448,

		[Description("Is 64 Bit")]
		Is_64_Bit = 449,

		[Description("Is SBS")]
		Is_SBS = 450,

		[Description("Is Server")]
		Is_Server = 451,

		[Description("Selected Certificate")]
		Selected_Certificate = 452,

		[Description("Is Server Core")]
		Is_Core_Only = 453,

		[Description("Service Pack Major Version")]
		Service_Pack_Major_Version = 454,

		[Description("Service Pack Minor Version")]
		Service_Pack_Minor_Version = 455,

		[Description("Computer Name")]
		Computer_Name = 456,

		[Description("Culture")]
		Culture = 457,

		[Description("Licenses")]
		Licenses = 458,

		[Description("Site Licenses")]
		Site_Licenses = 459,

		[Description("FAQ")]
		FAQ = 460,

		[Description("Help Videos")]
		Help_Videos = 461,

		[Description("Not Logged In")]
		Not_Logged_In = 462,

		[Description("Log out")]
		Logout = 463,

		[Description("About")]
		About = 464,

		[Description("Version")]
		Version = 465,

		[Description("About MultiSite Manager")]
		About_Multisite_Manager = 466,

		[Description("Edit Setup")]
		Edit_Settings = 467,

		[Description("Email server settings")]
		Email_Server_Settings = 468,

		[Description("Changing the MultiSite Manager settings would restart the MultiSite Manager service.  You will be logged out from your current session.  Once the service has restarted (which should take a few seconds), you can log back into the MultiSite Manager.")]
		Edit_Settings_Confirm = 469,

		[Description("NOTE")]
		Note = 470,

		[Description("For full functionality of PrineRex MultiSite Manager it is necessary to enable JavaScript. Please enable JavaScript in your browsers and refresh this page. If you're viewing this on a server platform with Internet Explorer Enhanced Security Configuration activated you may need to add this page to your Trusted Sites list.")]
		No_Javascript = 471,

		[Description("Manage")]
		Manage = 472,

		/// <summary>
		/// {0} receives an address and is inserted as-is. If the result is rendered as HTML, the
		/// address is plain text, not a link.
		/// </summary>
		[Description("Please email {0} if you have any comments or queries.")]
		Please_Email_Support = 473,

		/// <summary>
		/// {0} completes the year range after the hyphen. Only one argument is expected.
		/// </summary>
		[Description("PrineRex - Copyright 2002-{0} Example Software Pty. Ltd. All rights reserved. This program is protected by copyright law and international treaties. Unauthorized reproduction or distribution of this program may result in severe civil and criminal penalties and will be prosecuted to the maximum extent possible under the law.")]
		Bamm_Legal = 474,

		[Description("PrineRex no longer supports Central Administration (and its associated web interface). You will need to use the new MultiSite Manager to manage PrineRex v9 machines.")]
		Msg_Use_MultiSite_Manager = 475,

		[Description("System Info")]
		System_Info = 476,

		[Description("License Info")]
		License_Info = 477,

		[Description("Support")]
		Support = 478,

		[Description("Backup Planning")]
		Jobs_Graph = 479,

		[Description("View your backup schedules and estimated backup durations")]
		Jobs_Graph_Sub_Title = 480,

		[Description("License")]
		License = 481,

		[Description("Jobs (24Hrs)")]
		Jobs_24_Hours = 482,

		[Description("Last Status Of All Jobs")]
		Status_All_Jobs = 483,

		[Description("Please wait while we retrieve your system info")]
		System_Info_Title = 484,

		[Description("License Status")]
		License_Status_Title = 485,

		[Description("Welcome")]
		Welcome = 486,

		[Description("Upgrade")]
		Upgrade = 487,

		[Description("Latest")]
		Latest = 488,

		[Description("Stable")]
		Stable = 489,

		[Description("Critical")]
		Critical = 490,

		[Description("Select a version")]
		Select_Version = 491,

		/// <summary>
		/// Days, Hours, Minutes, Seconds and Ago (492–496) are lowercase words with no number or
		/// spacing. The caller supplies both, so "3" + " " + Hours + " " + Ago reads "3 hours ago".
		/// </summary>
		[Description("days")]
		Days = 492,

		[Description("hours")]
		Hours = 493,

		[Description("minutes")]
		Minutes = 494,

		[Description("seconds")]
		Seconds = 495,

		[Description("ago")]
		Ago = 496,

		/// <summary>
		/// Short connection statuses (497–515) pair with longer explanations (519–533) by appending
		/// _ErrMsg to the name. No fixed value offset exists: Unknown is 497 and Unknown_ErrMsg is
		/// 519 (22 apart), while Unauthorized is 499 and Unauthorized_ErrMsg is 520 (21 apart).
		/// </summary>
		[Description("Unknown")]
		Unknown = 497,

		/// <summary>
		/// Ok, Unavailable (512), UpgradeInProgress (514) and UpgradeFailed (515) have no _ErrMsg
		/// partner, so a lookup by name plus _ErrMsg fails for these four.
		/// </summary>
		[Description("Ok")]
		Ok = 498,

		[Description("Unauthorized")]
		Unauthorized = 499,

		[Description("Unreachable")]
		Unreachable = 500,

		/// <summary>
		/// NameResolutionFailure, ConnectFailure, ReceiveFailure, SendFailure, TrustFailure and
		/// SecureChannelFailure have the same names as System.Net.WebExceptionStatus members.
		/// Enum.Parse of such a status name into this enum resolves only for these six.
		/// </summary>
		[Description("Unresolvable hostname")]
		NameResolutionFailure = 501,

		[Description("TCP connection error")]
		ConnectFailure = 502,

		[Description("Message receive error")]
		ReceiveFailure = 503,

		[Description("SSL connection error")]
		SendFailure = 504,

		[Description("Invalid certificate")]
		TrustFailure = 505,

		[Description("SSL error")]
		SecureChannelFailure = 506,

		[Description("Computer ID unknown or changed")]
		UnknownMachineId = 507,

		[Description("Unexpected connection error")]
		OtherWebException = 508,

		[Description("Unexpected service error")]
		OtherServiceException = 509,

		[Description("Unexpected error")]
		OtherError = 510,

		/// <summary>
		/// Its text equals CentralAdminNotLicensed_ErrMsg (532). This is the only _ErrMsg pair
		/// whose short and long texts are identical.
		/// </summary>
		[Description("MultiSite Manager is not licensed")]
		CentralAdminNotLicensed = 511,

		[Description("Unavailable")]
		Unavailable = 512,

		[Description("Not connected")]
		TunnelNotConnected = 513,

		[Description("Upgrading...")]
		UpgradeInProgress = 514,

		[Description("Not connected - upgrade failed")]
		UpgradeFailed = 515,

		[Description("Pop Before SMTP")]
		Enum_PopBeforeSMTP = 516,

		[Description("Pop Before ESMTP")]
		Enum_PopBeforeESMTP = 517,

		/// <summary>
		/// Same text as Field_Connection_Type (220). It uses a lowercase label_ prefix, which a
		/// case-sensitive prefix match treats as distinct.
		/// </summary>
		[Description("Connection type")]
		label_Connection_Type = 518,

		[Description("Unknown status")]
		Unknown_ErrMsg = 519,

		[Description("The server returned HTTP response 401 (unauthorized).  The username or password may be incorrect.")]
		Unauthorized_ErrMsg = 520,

		[Description("The connection attempt has timed out. This can be caused by a network error, a computer outage, a service not running, an incorrect port assignment or a service running HTTPS when HTTP was expected.")]
		Unreachable_ErrMsg = 521,

		[Description("The hostname could not be resolved to an IP address. A DNS lookup failure may have occurred.")]
		NameResolutionFailure_ErrMsg = 522,

		[Description("An error has been encountered while establishing a connection at the transport layer. The port may only be accepting UDP connections.")]
		ConnectFailure_ErrMsg = 523,

		[Description("The remote server has not sent a complete response.")]
		ReceiveFailure_ErrMsg = 524,

		[Description("A complete request could not be sent to the remote server. The remote server may be expecting a HTTP connection but a HTTPS connection was attempted.")]
		SendFailure_ErrMsg = 525,

		/// <summary>
		/// Ends with a trailing space, as UnknownMachineId_ErrMsg (528) does. Appended text follows
		/// without an added separator.
		/// </summary>
		[Description("The certificate received could not be verified. Either it is not signed by a trusted root or it is not valid for connecting via the hostname supplied. ")]
		TrustFailure_ErrMsg = 526,

		[Description("An unspecified SSL error has been encountered.")]
		SecureChannelFailure_ErrMsg = 527,

		[Description("The server returned HTTP response 404 (not found). The machine ID on the server does not match the machine ID on the client. This can occur when: PrineRex has been uninstalled then reinstalled, the IP address or hostname was assigned to a different machine. ")]
		UnknownMachineId_ErrMsg = 528,

		[Description("Could not connect, reason unknown.")]
		OtherWebException_ErrMsg = 529,

		[Description("The connection was successful but the service returned an unexpected HTTP error.")]
		OtherServiceException_ErrMsg = 530,

		/// <summary>
		/// Ends with two spaces after the full stop, which are kept as part of the text.
		/// </summary>
		[Description("An unexpected error has occurred.  ")]
		OtherError_ErrMsg = 531,

		[Description("MultiSite Manager is not licensed")]
		CentralAdminNotLicensed_ErrMsg = 532,

		[Description("Site has not connected to the MultiSite Manager")]
		TunnelNotConnected_ErrMsg = 533,

		/// <summary>
		/// Same text as BackupJobs_Col_Cancel_Job (138). It serves as the title paired with
		/// Cancel_Job_Msg (535).
		/// </summary>
		[Description("Cancel Job")]
		Cancel_Job_Msg_Title = 534,

		[Description("Are you sure you would like to cancel this job?")]
		Cancel_Job_Msg = 535,

		[Description("Remember Me?")]
		Field_RememberMe = 536,

		[Description("Stay signed in?")]
		Field_Stay_Signed_In = 537,

		/// <summary>
		/// Of the job states Queued, Running, Finished, Stalled and Missed (538–544), only Stalled
		/// and Missed have a _Description member, each at the value right after its label.
		/// </summary>
		[Description("Queued")]
		Queued = 538,

		[Description("Running")]
		Running = 539,

		[Description("Finished")]
		Finished = 540,

		[Description("Stalled")]
		Stalled = 541,

		[Description("The backup job has overrun and caused a scheduled run to be skipped")]
		Stalled_Description = 542,

		[Description("Missed")]
		Missed = 543,

		[Description("The backup job has missed one or more scheduled executions")]
		Missed_Description = 544,

		[Description("Yes")]
		Yes = 545,

		[Description("No")]
		No = 546,

		[Description("Reports for")]
		Reports_For = 547,

		[Description("The existing key must be deactivated before a new key can be activated.")]
		Msg_DeactivateCurrentBammLicense = 548,

		/// <summary>
		/// License headings pair with body texts by adjacency: ActiveKeys 549 with NoActive 550,
		/// and LegacyKeys 557 with Legacy 558. DeactivatedKeys (551), Inactive (556) and Migrated
		/// (559) stand on their own.
		/// </summary>
		[Description("Active Keys")]
		License_ActiveKeys = 549,

		[Description("There are no active product keys on your system.")]
		License_NoActive = 550,

		[Description("Deactivated Keys")]
		License_DeactivatedKeys = 551,

		[Description("The following license was successfully deactivated:")]
		Msg_License_Deactivated = 552,

		[Description("License Successfully Deactivated")]
		License_Successfully_Deactivated = 553,

		[Description("The following license was successfully activated:")]
		Msg_License_Activated = 554,

		[Description("License Successfully Activated")]
		License_Successfully_Activated = 555,

		[Description("The following product keys are currently inactive:")]
		License_Inactive = 556,

		[Description("Legacy Keys")]
		License_LegacyKeys = 557,

		[Description("The following legacy product keys are currently on your system:")]
		License_Legacy = 558,

		[Description("The following product keys were migrated across from an older version of PrineRex:")]
		License_Migrated = 559,

		[Description("Unlicensed Features")]
		License_UnlicensedFeatures = 560,

		[Description("Unlicensed")]
		License_Unlicensed = 561,

		[Description("The following features are unlicensed and will expire after the trial period:")]
		License_UnlicensedDescr = 562,

		/// <summary>
		/// License_DaysLeft_InTrial, _InBeta and License_DaysLeft (563–565) are lowercase fragments
		/// that follow a number: "12 days left in trial". They are always plural, so a count of 1
		/// still gives "1 days left", unlike the _S forms further down.
		/// </summary>
		[Description("days left in trial")]
		License_DaysLeft_InTrial = 563,

		[Description("days left in beta")]
		License_DaysLeft_InBeta = 564,

		[Description("days left")]
		License_DaysLeft = 565,

		[Description("Not Licensed")]
		License_NotLicensed = 566,

		[Description("Licensed")]
		Licensed = 567,

		[Description("MultiSite Manager cannot be used to remotely activate a PrineRex v8.3 license. You can activate the license directly from the PrineRex v8.3 installation or upgrade the installation to v8.4 or later. PrineRex v8.3 is the only version that does not support MultiSite Manager remote license activation.")]
		License_Activation_Not_For_830 = 568,

		[Description("Trial Extension")]
		TrialExtension = 569,

		[Description("License Expired")]
		Msg_License_Expired = 570,

		[Description("Beta Expired")]
		Msg_Beta_Expired = 571,

		[Description("Upgrade Protection Expired")]
		Msg_Upgrade_Protection_Expired = 572,

		[Description("Trial Expired")]
		Msg_Trial_Expired = 573,

		[Description("Trial")]
		Trial = 574,

		[Description("Standalone")]
		Standalone = 575,

		/// <summary>
		/// {0} receives the new version string and is the only placeholder.
		/// </summary>
		[Description("Version {0} is now available")]
		New_Version_Available = 576,

		[Description("No Upgrade Protection")]
		Msg_No_Upgrade_Protection = 577,

		[Description("Expired")]
		Expired = 578,

		[Description("Not Available")]
		License_NotInstalled = 579,

		[Description("Reports")]
		Latest_Reports = 580,

		[Description("View the most recent report for each backup job on the (currently) selected site")]
		Latest_Reports_Sub_Heading = 581,

		[Description("License Summary")]
		License_Summary = 582,

		/// <summary>
		/// Four summary sub-headings cover the selected-site and all-sites views for all licenses
		/// (583, 585) and for trial licenses (584, 586).
		/// </summary>
		[Description("View the status of all licenses on the (currently) selected site")]
		Latest_Summary_Sub_Heading = 583,

		[Description("View the status of trial licenses on the (currently) selected site")]
		Latest_Trial_Summary_Sub_Heading = 584,

		[Description("View the status of all licenses across all sites")]
		Latest_Summary_Sub_Heading_All_Sites = 585,

		[Description("View the status of all trial across all sites")]
		Latest_Trail_Summary_Sub_Heading_All_Sites = 586,

		[Description("Backup Jobs")]
		All_Jobs = 587,

		[Description("View all backup jobs on the (currently) selected site")]
		All_Jobs_Sub_Heading = 588,

		[Description("Backup Jobs With Alerts")]
		Backup_Jobs_With_Alerts = 589,

		[Description("Status of Jobs Run in the Last 24 Hours")]
		Last_24_Hours_Summary = 590,

		[Description("Last Execution Status of All Jobs")]
		Last_Status_All_Jobs_Summary = 591,

		[Description("Activation Failure")]
		Activation_Failure = 592,

		[Description("Deactivation Failure")]
		Deactivation_Failure = 593,

		[Description("Product Key")]
		Product_Key = 594,

		[Description("Please enter your product key")]
		Key_Required = 595,

		[Description("Please enter your email address")]
		Email_Required = 596,

		[Description("Please enter your new password")]
		Password_Required = 597,

		[Description("Please enter your product key or token")]
		Key_Token_Required = 598,

		[Description("Product Key Required For Machine")]
		Key_Required_For_Machine = 599,

		/// <summary>
		/// Two key shapes are described: five hyphen-joined groups of five characters (5×5 + 4
		/// hyphens = 29) or one group of five and one of eight (5 + 1 + 8 = 14). The text only
		/// describes the shapes; the enum does not check them.
		/// </summary>
		[Description("Valid keys are of the form: XXXXX-XXXXX-XXXXX-XXXXX-XXXXX or XXXXX-XXXXXXXX")]
		Valid_Key_Format = 600,

		[Description("Invalid product key.")]
		Invalid_Key = 601,

		[Description("No account found with this email address, please check and try again.")]
		Invalid_UserEmail = 602,

		[Description("MultiSite Manager is unable to contact the PrineRex license server to validate the key.")]
		Unable_To_Validate_License = 603,

		[Description("License Details For Machine")]
		License_Details_For_Machine = 604,

		[Description("An unknown licensing error has occurred")]
		Msg_Licensing_Unknown_Error = 605,

		[Description("The product key is already activated on this computer")]
		Msg_Already_Activated = 606,

		[Description("Feature")]
		Feature = 607,

		[Description("Activated")]
		Activated = 608,

		[Description("All Licenses")]
		All_Keys = 609,

		[Description("Deactivated")]
		Deactivated = 610,

		[Description("Upgrade protection until")]
		Upgrade_Protection_Until = 611,

		/// <summary>
		/// Manual activation steps run 614 to 618 with suffixes Step1, Step2, Step2a, Step2b and
		/// Step3. Building names from a step number finds only 1, 2 and 3; the a and b steps need
		/// their own names.
		/// </summary>
		[Description("Manual Activation")]
		Manual_Activation = 612,

		[Description("MultiSite Manager could not access the internet in order to perform your request. Please follow the instructions on this page to complete your activation.")]
		ManualActivation_Msg = 613,

		[Description("Use the Save button to download the activation request file to a network location or portable media, such as a USB stick.")]
		ManualActivation_Step1 = 614,

		/// <summary>
		/// Contains an HTML anchor with single-quoted attributes. It displays as a link only where
		/// the text is inserted as HTML; an encoded insertion shows the tags.
		/// </summary>
		[Description("Navigate to <a href='https://www.vendor.example/activateba'>https://www.vendor.example/activateba</a> on a computer with internet access.")]
		ManualActivation_Step2 = 615,

		[Description("Follow the instructions on the activateba page to generate a return license key file.")]
		ManualActivation_Step2a = 616,

		[Description("Save the return license key file to the USB stick.")]
		ManualActivation_Step2b = 617,

		[Description("Browse to the license key file using the Manual Activation dialog, load the license key and select the Activate button to complete the manual activation process.")]
		ManualActivation_Step3 = 618,

		[Description("Failed to open the file.")]
		Msg_FailedToOpenFile = 619,

		[Description("Manual Deactivation")]
		Manual_Deactivation = 620,

		[Description("MultiSite Manager could not access the internet in order to perform your request. Please follow the instructions on this page to complete your deactivation.")]
		ManualDeactivation_Msg = 621,

		/// <summary>
		/// Also embeds an HTML anchor, so the same rendering rule as ManualActivation_Step2
		/// applies.
		/// </summary>
		[Description("Click 'Deactivate' button and save the deactivation file. You should then copy this file to a machine that has internet access and navigate to <a href='https://www.vendor.example/activatev6'>https://www.vendor.example/activatev6</a>. Follow the instructions on that page.")]
		ManualDeactivation_Step1 = 622,

		/// <summary>
		/// The escapes yield the literal characters " / \ [ ] : ; | = , + * ? &lt; &gt; in the
		/// message. The 3 to 20 length range exists only as wording here, and the &lt; &gt; would
		/// need encoding if shown as HTML.
		/// </summary>
		[Description("Usernames must be between 3 and 20 characters long, and must not contain any of the following characters: \"/\\[]:;|=,+*?<>")]
		Valid_User_Name_Format = 623,

		[Description("This computer is not licensed for MultiSite Manager.  Management of other computers is restricted.")]
		CentralAdminNotLicensedMessage = 624,

		[Description("Never")]
		Never = 625,

		[Description("Not available")]
		NotAvailable = 626,

		[Description("Full report")]
		Full_Report = 627,

		[Description("Expires In")]
		Expires_In = 628,

		[Description("No remote certificate available.")]
		RemoteCertificateNotAvailable = 629,

		[Description("Name on remote certificate does not match hostname.")]
		RemoteCertificateNameMismatch = 630,

		[Description("Chain of trust could not be established for remote certificate.")]
		RemoteCertificateChainErrors = 631,

		[Description("SSL certificate validation error.")]
		SslCertificateValidationError = 632,

		[Description("More information.")]
		MoreInformation = 633,

		/// <summary>
		/// Trial titles 634–639 are keyed by days left: 14, 7, 1, 0, Expired and Expired1, each
		/// with a matching _Msg_ group.
		/// </summary>
		[Description("Your trial of PrineRex MultiSite Manager expires in 14 days.")]
		Trial_Expiry_14_Title = 634,

		[Description("Your trial of PrineRex MultiSite Manager expires in 7 days.")]
		Trial_Expiry_7_Title = 635,

		[Description("Your trial of PrineRex MultiSite Manager expires in 1 day.")]
		Trial_Expiry_1_Title = 636,

		[Description("Your PrineRex MultiSite Manager trial expires today.")]
		Trial_Expiry_0_Title = 637,

		/// <summary>
		/// Same text as Trial_Expiry_Expired1_Title (639), Trial_Expiry_Expired_Msg_0 (653) and
		/// Trial_Expiry_Expired1_Msg_0 (656): four members, one wording.
		/// </summary>
		[Description("Your trial of PrineRex MultiSite Manager has expired.")]
		Trial_Expiry_Expired_Title = 638,

		[Description("Your trial of PrineRex MultiSite Manager has expired.")]
		Trial_Expiry_Expired1_Title = 639,

		/// <summary>
		/// _Msg_ groups differ in length: 14, 7, 1 and Expired have suffixes 0–2, while 0 and
		/// Expired1 have 0–3. Code that walks suffixes until a name is not found handles both
		/// lengths.
		/// </summary>
		[Description("You are just over halfway through your trial of PrineRex MultiSite Manager.")]
		Trial_Expiry_14_Msg_0 = 640,

		[Description("When your trial has expired you will no longer be able to remotely update your PrineRex installations, manage backup jobs and restores or view reports and alerts from PrineRex MultiSite Manager.")]
		Trial_Expiry_14_Msg_1 = 641,

		[Description("Did you know that we offer flexible pricing for PrineRex MultiSite Manager, both in 12 and 24 month licenses?  Don't be left unprotected. Buy now to continue accessing PrineRex MultiSite Manager.")]
		Trial_Expiry_14_Msg_2 = 642,

		[Description("There is only one week remaining in your trial of PrineRex MultiSite Manager.")]
		Trial_Expiry_7_Msg_0 = 643,

		[Description("If you let your trial expire, you will no longer be able to remotely update your PrineRex installations, manage backup jobs and restores or view reports and alerts from PrineRex MultiSite Manager.")]
		Trial_Expiry_7_Msg_1 = 644,

		/// <summary>
		/// Embeds a mailto anchor in HTML, so it renders as a link only when inserted as markup.
		/// </summary>
		[Description("Any final questions for our <a href='mailto:support@vendor.example'>support</a> team?  Buy now to ensure continuous and uninterrupted access.")]
		Trial_Expiry_7_Msg_2 = 645,

		[Description("Only 1 day left on your trial of PrineRex MultiSite Manager.")]
		Trial_Expiry_1_Msg_0 = 646,

		[Description("You're now on your last day of your trial. It's important you purchase PrineRex MultiSite Manager today.  From tomorrow, you will no longer be able to remotely update your PrineRex installations, manage backup jobs and restores or view reports and alerts from PrineRex MultiSite Manager.")]
		Trial_Expiry_1_Msg_1 = 647,

		/// <summary>
		/// Ends with two &lt;br&gt; tags, which as HTML leave a blank line after the sentence. In
		/// plain text they appear literally.
		/// </summary>
		[Description("Companies like Contoso, Fabrikam University, Northwind and Tailspin rely on PrineRex, so you are in safe hands.<br><br>")]
		Trial_Expiry_1_Msg_2 = 648,

		[Description("Your PrineRex MultiSite Manager trial expires today.")]
		Trial_Expiry_0_Msg_0 = 649,

		[Description("You are in the final hours of your trial.")]
		Trial_Expiry_0_Msg_1 = 650,

		[Description("Do you have any final questions?")]
		Trial_Expiry_0_Msg_2 = 651,

		[Description("You will need to purchase a license key today to keep using PrineRex MultiSite Manager.")]
		Trial_Expiry_0_Msg_3 = 652,

		[Description("Your trial of PrineRex MultiSite Manager has expired.")]
		Trial_Expiry_Expired_Msg_0 = 653,

		[Description("No longer will you be able to remotely update your PrineRex installations, manage backup jobs and restores or view reports and alerts from PrineRex MultiSite Manager.")]
		Trial_Expiry_Expired_Msg_1 = 654,

		[Description("Buy now to regain full access to PrineRex MultiSite Manager.")]
		Trial_Expiry_Expired_Msg_2 = 655,

		[Description("Your trial of PrineRex MultiSite Manager has expired.")]
		Trial_Expiry_Expired1_Msg_0 = 656,

		[Description("Welcome back! As you may be aware your trial of PrineRex MultiSite Manager is now over. ")]
		Trial_Expiry_Expired1_Msg_1 = 657,

		[Description("As soon as you buy PrineRex MultiSite Manager, you gain full access to remotely update your PrineRex installations, manage backup jobs and restores, and view reports and alerts from PrineRex MultiSite Manager.")]
		Trial_Expiry_Expired1_Msg_2 = 658,

		[Description("Did you know that we offer flexible pricing for PrineRex MultiSite Manager, both in 12 and 24 month licenses?")]
		Trial_Expiry_Expired1_Msg_3 = 659,

		/// <summary>
		/// Trial_Expires_Today, Trial_Expiry_Msg and Trial_Expiry_Msg_S cover a count of 0, several
		/// and 1. For example, 3 with Trial_Expiry_Msg gives "Trial expires in 3 days", and 1 with
		/// the _S form gives "Trial expires in 1 day".
		/// </summary>
		[Description("Trial expires today")]
		Trial_Expires_Today = 660,

		[Description("Trial expires in {0} days")]
		Trial_Expiry_Msg = 661,

		[Description("Trial expires in {0} day")]
		Trial_Expiry_Msg_S = 662,

		/// <summary>
		/// The span tags wrap the word "expired", so the word can be styled when the text is
		/// rendered as HTML.
		/// </summary>
		[Description("Trial <span>expired</span>")]
		Trial_Expired = 663,

		/// <summary>
		/// Beta_Expires_Today, Beta_Expiry_Msg and Beta_Expiry_Msg_S (664–666) repeat the today,
		/// plural and singular trio, and Beta_Expired (667) covers the expired case.
		/// </summary>
		[Description("Beta expires today")]
		Beta_Expires_Today = 664,

		[Description("Beta expires in {0} days")]
		Beta_Expiry_Msg = 665,

		[Description("Beta expires in {0} day")]
		Beta_Expiry_Msg_S = 666,

		[Description("Beta has expired. Please go to PrineRex downloads to download the latest version.")]
		Beta_Expired = 667,

		/// <summary>
		/// Subscription titles 668–673 are keyed by 30, 15, 7, 1 and 0 days, then Expired. These
		/// steps differ from the trial steps of 14, 7, 1 and 0.
		/// </summary>
		[Description("Your license for PrineRex MultiSite Manager expires in 30 days.")]
		Subscription_Expiry_30_Title = 668,

		[Description("Your PrineRex MultiSite Manager license expires in 15 days.")]
		Subscription_Expiry_15_Title = 669,

		[Description("7 days remaining till your PrineRex MultiSite Manager license expires.")]
		Subscription_Expiry_7_Title = 670,

		[Description("Your PrineRex MultiSite Manager license expires tomorrow.")]
		Subscription_Expiry_1_Title = 671,

		[Description("Your PrineRex MultiSite Manager license expires today.")]
		Subscription_Expiry_0_Title = 672,

		[Description("Your PrineRex MultiSite Manager license has expired.")]
		Subscription_Expiry_Expired_Title = 673,

		/// <summary>
		/// Like the trial forms, Subscription_Expiry_Msg takes a count as {0} for plurals, and
		/// Subscription_Expiry_Msg_S (675) is the singular form. With 15 the first gives "License
		/// expires in 15 days".
		/// </summary>
		[Description("License expires in {0} days")]
		Subscription_Expiry_Msg = 674,

		[Description("License expires in {0} day")]
		Subscription_Expiry_Msg_S = 675,

		[Description("License expired")]
		Subscription_Expired = 676,

		/// <summary>
		/// Same text as Msg_Upgrade_Protection_Expired (572).
		/// </summary>
		[Description("Upgrade Protection Expired")]
		BackupCare_Expired = 677,

		[Description("License expires today")]
		Subscription_Expires_Today = 678,

		/// <summary>
		/// BCRemain_None, BCRemain_Trial and BCRemain_BackupCare (679–681) are three states. The
		/// last two share texts with Trial (574) and Upgrade_Protection (100).
		/// </summary>
		[Description("None")]
		BCRemain_None = 679,

		[Description("Trial")]
		BCRemain_Trial = 680,

		[Description("Upgrade Protection")]
		BCRemain_BackupCare = 681,

		/// <summary>
		/// Same text as Subscription_Expiry_15_Msg_1 (686). Subscription message groups have
		/// suffixes 0–2, except the 7-day group, which stops at 1.
		/// </summary>
		[Description("If you let your license expire, you will no longer be able to remotely update your PrineRex installations, manage backup jobs and restores or view reports and alerts from PrineRex MultiSite Manager.")]
		Subscription_Expiry_30_Msg_0 = 682,

		[Description("We offer flexible pricing for PrineRex MultiSite Manager, both in 12 and 24 month licenses.  Don't be left unprotected. Buy now to continue accessing PrineRex MultiSite Manager.")]
		Subscription_Expiry_30_Msg_1 = 683,

		/// <summary>
		/// The strong tags bold the discount phrase when the text is rendered as HTML.
		/// Subscription_Expiry_15_Msg_2 (687) uses the same markup.
		/// </summary>
		[Description("You'll want to renew your license before it expires so you don't miss out on a <strong>30% discount</strong> for early renewal.")]
		Subscription_Expiry_30_Msg_2 = 684,

		[Description("There is just over two weeks remaining of your PrineRex MultiSite Manager license.")]
		Subscription_Expiry_15_Msg_0 = 685,

		[Description("If you let your license expire, you will no longer be able to remotely update your PrineRex installations, manage backup jobs and restores or view reports and alerts from PrineRex MultiSite Manager.")]
		Subscription_Expiry_15_Msg_1 = 686,

		[Description("Renew today, and you'll receive a <strong>30% discount</strong> for early renewal. ")]
		Subscription_Expiry_15_Msg_2 = 687,

		[Description("Your access to PrineRex MultiSite Manager expires in a week.  If you don't renew shortly, you will lose access to our unified console to simplify the remote management of your PrineRex installations.")]
		Subscription_Expiry_7_Msg_0 = 688,

		/// <summary>
		/// Embeds the same mailto anchor as Trial_Expiry_7_Msg_2, and Subscription_Expiry_0_Msg_1
		/// (694) does the same.
		/// </summary>
		[Description("Do you have any final questions for our <a href='mailto:support@vendor.example'>support</a> team?  Renew now to ensure continuous and uninterrupted access.")]
		Subscription_Expiry_7_Msg_1 = 689,

		[Description("Only 1 day remaining for access to PrineRex MultiSite Manager.")]
		Subscription_Expiry_1_Msg_0 = 690,

		[Description("It's important you renew your license to PrineRex MultiSite Manager today.  From tomorrow, you will no longer be able to remotely update your PrineRex installations, manage backup jobs and restores or view reports and alerts from PrineRex MultiSite Manager.")]
		Subscription_Expiry_1_Msg_1 = 691,

		[Description("Don't delay, Buy Now.")]
		Subscription_Expiry_1_Msg_2 = 692,

		[Description("You only have a few hours of access remaining if you do not renew.")]
		Subscription_Expiry_0_Msg_0 = 693,

		[Description("Do you have any final questions for our <a href='mailto:support@vendor.example'>support</a> team?")]
		Subscription_Expiry_0_Msg_1 = 694,

		[Description("Renew your license today to keep using PrineRex MultiSite Manager.")]
		Subscription_Expiry_0_Msg_2 = 695,

		[Description("Welcome back! As you may be aware, your access to PrineRex MultiSite Manager is now restricted.")]
		Subscription_Expiry_Expired_Msg_0 = 696,

		[Description("You will need to renew your PrineRex MultiSite Manager license to gain full access to the console again.  Full access means you can continue to remotely update your PrineRex installations, manage backup jobs and restores, and view reports and alerts from PrineRex MultiSite Manager.")]
		Subscription_Expiry_Expired_Msg_1 = 697,

		[Description("We offer flexible pricing for PrineRex MultiSite Manager, both in 12 and 24 month licenses.")]
		Subscription_Expiry_Expired_Msg_2 = 698,

		/// <summary>
		/// Contains a typographic apostrophe rather than ASCII. The file must be saved in an
		/// encoding that keeps it, as several Welcome_ texts below also need.
		/// </summary>
		[Description("Welcome to PrineRex’s MultiSite Manager")]
		Welcome_Title = 699,

		/// <summary>
		/// Keeps a trailing space, as Welcome_Follow_Steps (701) does, so a following sentence can
		/// be appended directly.
		/// </summary>
		[Description("To start remotely managing your PrineRex installations, your will need to verify your installations and set up your sites. ")]
		Welcome_Sub_Paragraph = 700,

		[Description("Follow these simple steps: ")]
		Welcome_Follow_Steps = 701,

		[Description("Verify your PrineRex installations.")]
		Welcome_Follow_Step1_Title = 702,

		[Description("These steps are performed on each PrineRex computer that is to be remotely managed.")]
		Welcome_Follow_Step1_Title_Sub = 703,

		[Description("Check that the computer is running PrineRex v8 and update to v8 or later if required.")]
		Welcome_Follow_Step1_Point_1 = 704,

		[Description("Check that the PrineRex installation’s BackupCare subscription is active, and update if required.")]
		Welcome_Follow_Step1_Point_2 = 705,

		[Description("Set up your sites and a Site Controller for each site.")]
		Welcome_Follow_Step2_Title = 706,

		/// <summary>
		/// {0} sits directly before "A site" with no space after it. The argument alone separates
		/// the two sentences, so a line break or space must come from the argument.
		/// </summary>
		[Description("Perform these steps on only one computer in each site - the Site Controller. {0}A site is a collection of PrineRex computers in a local network.")]
		Welcome_Follow_Step2_Title_Sub = 707,

		[Description("Select a PrineRex computer to be the Site Controller for each site that you want to set up.")]
		Welcome_Follow_Step2_Point_1 = 708,

		[Description("Open PrineRex on the Site Controller’s, and select Remote tab > Remote Setup.")]
		Welcome_Follow_Step2_Point_2 = 709,

		[Description("Select the Site Controller role and register the site to the MultiSite Manager.")]
		Welcome_Follow_Step2_Point_3 = 710,

		[Description("This new site and the Site Controller computer will appear in the MultiSite Manager UI.")]
		Welcome_Follow_Step2_End = 711,

		[Description("Add your PrineRex computers.")]
		Welcome_Follow_Step3_Title = 712,

		[Description("These steps are performed on each PrineRex installation that is to be remotely managed.")]
		Welcome_Follow_Step3_Title_Sub = 713,

		[Description("Start PrineRex and select the Remote tab > Remote Setup.")]
		Welcome_Follow_Step3_Point_1 = 714,

		[Description("Add the computer to the Site Controller for that computer’s site.")]
		Welcome_Follow_Step3_Point_2 = 715,

		[Description("Each PrineRex computer added to a Site Controller will appear in the MultiSite Manager UI.")]
		Welcome_Follow_Step3_End = 716,

		/// <summary>
		/// {0} ends the sentence. Formatting it with the Welcome_Setup_Guide text (718) makes the
		/// sentence finish with "setup guide".
		/// </summary>
		[Description("Detailed information about these steps can be found in the MultiSite Manager {0}")]
		Welcome_End = 717,

		[Description("setup guide")]
		Welcome_Setup_Guide = 718,

		/// <summary>
		/// Account_ members run from 719 to 741, except Field_Old_Password (737), which sits among
		/// them without the prefix.
		/// </summary>
		[Description("Create a new user account")]
		Account_Create_New = 719,

		[Description("Enter new account details")]
		Account_Enter_New_Details = 720,

		[Description("Unable to create new user account")]
		Account_Cannot_Create_New = 721,

		[Description("User can manage all sites")]
		Account_Can_Manage_All_Sites = 722,

		[Description("Register")]
		Account_Register = 723,

		[Description("Please select an account")]
		Account_Please_Select = 724,

		[Description("Delete")]
		Account_Delete = 725,

		[Description("Are you sure you want to delete this account?")]
		Account_Delete_Confirm = 726,

		[Description("Create new")]
		Account_Create_New_Button = 727,

		[Description("Permitted Site")]
		Account_Permitted_Site = 728,

		[Description("Site permissions")]
		Account_Site_Permissions = 729,

		[Description("Manage user accounts")]
		Account_Manage = 730,

		/// <summary>
		/// The asterisk convention exists only in this wording. The enum holds nothing that marks
		/// administrators.
		/// </summary>
		[Description("Select an account (* indicates that user is an Administrator)")]
		Account_Select = 731,

		[Description("Account not found")]
		Account_Not_Found = 732,

		[Description("Account saved")]
		Account_Saved = 733,

		[Description("Unable to save account")]
		Account_Saving_Failed = 734,

		[Description("Edit account")]
		Account_Edit = 735,

		[Description("Account successfully modified")]
		Account_Edit_Success = 736,

		[Description("Old password")]
		Field_Old_Password = 737,

		[Description("User accounts")]
		Account_User_Accounts = 738,

		[Description("Unable to retrieve account")]
		Account_Unable_To_Retrieve = 739,

		[Description("Permitted Site(s)")]
		Account_Permitted_Sites = 740,

		[Description("Email address required")]
		Account_Email_Not_Configured = 741,

		/// <summary>
		/// MSP_ members are spread over 742–761 and mixed with License_, Subscription_ and Btn_
		/// members. No value range covers only them.
		/// </summary>
		[Description("BAaaS Subscription")]
		MSP_BAaaS_Subscription = 742,

		[Description("Last Verification")]
		MSP_Last_Verification = 743,

		[Description("Next Verification")]
		MSP_Next_Verification = 744,

		[Description("Verification Status")]
		MSP_Last_Verification_Status = 745,

		[Description("Verification failed")]
		MSP_Last_Verification_Failed = 746,

		[Description("BAaaS Subscriptions")]
		MSP_BAaaS_Subscriptions = 747,

		[Description("Active Subscriptions")]
		License_ActiveSubscriptions = 748,

		[Description("Subscription ID")]
		License_Subscription_ID = 749,

		[Description("The following BAaaS subscriptions are activated on your system")]
		License_Subscription_Title = 750,

		[Description("Current BAaaS Subscription Status")]
		MSP_Current_Status_Title = 751,

		[Description("Installation ID")]
		MSP_Installation_ID = 752,

		[Description("Client")]
		MSP_Client = 753,

		[Description("Verified Hostname")]
		MSP_Verified_Hostname = 754,

		/// <summary>
		/// Parallels License_NoActive (550) for subscriptions instead of product keys.
		/// </summary>
		[Description("There are no active BAaaS subscriptions on your system.")]
		Subscription_NoActive = 755,

		[Description("Verification Expires")]
		MSP_Expires = 756,

		[Description("Activate Token")]
		Btn_Activate_Token = 757,

		[Description("Verify Now")]
		Btn_Verify_Now = 758,

		[Description("Open BAaaS Portal")]
		Btn_Open_BAaaS_Portal = 759,

		[Description("Activate BAaaS Token")]
		MSP_Activate_Token = 760,

		[Description("Token Required For Machine")]
		MSP_Token_Required_For_Machine = 761,

		/// <summary>
		/// The trademark sign is non-ASCII, like the apostrophes above, and relies on the file's
		/// encoding.
		/// </summary>
		[Description("Blocked by CryptoSafeGuard™")]
		Blocked_By_CSG = 762,

		[Description("CryptoSafeGuard™ unavailable")]
		Tooltip_CSG_Unavailable = 763,

		[Description("CryptoSafeGuard™ active")]
		Tooltip_CSG_Active = 764,

		/// <summary>
		/// The last value is 765. Giving the next member 766 keeps every value from 0 up to the
		/// highest one defined.
		/// </summary>
		[Description("CryptoSafeGuard™ inactive")]
		Tooltip_CSG_Inactive = 765,
		
		#endregion
	}

	#endregion
}
