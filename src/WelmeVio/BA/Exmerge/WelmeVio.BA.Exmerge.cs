/*
 * Declares the contracts for exporting mailboxes. IMailboxExportWrapper exposes start information,
 * Initialize, Execute, which takes an activity and server info and returns a bool, ParseLogs, the
 * resulting report sections and restore info. IMailboxExportStartInformation holds the job inputs:
 * period and date range, mailboxes, server, logon, target directories, write mode, PST format and
 * folder include or exclude lists, with ParametersHaveBeenSet as a readiness check. The file also
 * declares an installer check and a file encoding choice.
 */
using System;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.UserId;
using WelmeVio.SupportedApplications;
using WelmeVio.Activities;

namespace WelmeVio.BA.Exmerge
{
	public interface IMailboxExportWrapper {
		IMailboxExportStartInformation StartInfo {get;}
		void Initialize();
		bool Execute(Activity activity, ServerInfo exchangeServerInfo);
		void ParseLogs();
		MailboxExportSection[] Reports {get; }
		MailboxJobRestoreInfo	RestoreInfo {get;set;}
	}
	public enum WriteMode { Update, Overwrite, Write, DirectToDestination }
	public interface IMailboxExportStartInformation
	{
		WelmeVio.BA.BackupJobs.ExecutionKey ExecutionKey{get;set;}
		string ExecutionPhase{get;set;}
		WelmeVio.BA.BackupDestinations.Fixed.Exmerge.GroupingPeriod Period {get;set;}
		DateTime StartDate {get;set;}
		DateTime EndDate {get;set;}
		bool DeleteOriginalFromServer{get;set;}
		ExchangeMailbox[] Mailboxes{get;set;}
		ServerInfo ExchangeServer{get;set;}
		LogonUPD Logon{get;set;}
		string GroupingPeriodText{get;set;}
		string TargetRootDirectory{get;set;}
		string TargetSubDirectory{get;set;}
		WriteMode WriteMode{get;set;}
		void SetFoldersToExclude(string[] folders);
		void SetFoldersToInclude(string[] folders);
		void ClearFoldersToExcludeOrInclude();
		bool ParametersHaveBeenSet();
		TargetPSTFormat TargetPSTFormat{get;set;}
		string GetPSTFilenameForMailbox( ExchangeMailbox mailbox );
		/// <summary>
		/// Setter only, so an implementation takes the destination without exposing it back through
		/// this interface.
		/// </summary>
		ExchangeMailbox DestinationMailbox{ set; }
	}
	public interface IExmergeInstaller:WelmeVio.BA.Windows.Forms.IInstaller
	{
		bool IsExchangeManagementToolsInstalled();
	}
	public enum FileEncodingMethod
	{
		Unicode,
		UTF8,
		ASCII,
	}
}
