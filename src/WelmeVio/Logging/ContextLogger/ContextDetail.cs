/*
 * Records where and by whom a log item is written: date, time, machine, application domain,
 * process, thread, context and user. The parameterless constructor samples these from the current
 * thread and process, while the other restores a stored snapshot. All fields are readonly, so a
 * snapshot never changes once built.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.Remoting.Messaging;

namespace WelmeVio.Logging.ContextLogger
{
	/// <summary>
	/// Details about the context in which a log item is being recorded.
	/// </summary>
	[Serializable]
	public class ContextDetail
	{
		public readonly string Date;
		public readonly string Time;
		public readonly string MachineName;
		public readonly string AppDomainName;
		public readonly int ProcessID;
		public readonly int ThreadID;
		public readonly string ThreadName;
		public readonly int ContextID;
		public readonly string UserName;

		public ContextDetail()
		{
			// The timestamp is split on spaces: piece 0 becomes Date and piece 1 becomes Time, and
			// any later pieces are dropped.
			string[] dateTime = (DateTimeEx.ToUniversalString(DateTimeEx.Now)).Split(' ');

			Date = dateTime[0];
			Time = dateTime[1];

			MachineName = System.Environment.MachineName;
			AppDomainName = AppDomainEx.GetReallyFriendlyName(AppDomain.CurrentDomain);
			ProcessID = Process.GetCurrentProcess().Id;
			ThreadID = Thread.CurrentThread.ManagedThreadId;
			ThreadName = Thread.CurrentThread.Name;
			ContextID = Thread.CurrentContext.ContextID;

			// An identity that is not authenticated gets a fixed placeholder instead of its name.
			if (Thread.CurrentPrincipal.Identity.IsAuthenticated)
				UserName = Thread.CurrentPrincipal.Identity.Name;
			else
				UserName = "Unauthenticated";
		}

		public ContextDetail(string date, string time, string machineName, string appDomainName, int processID, int threadID, string threadName, int contextID, string userName)
		{
			Date = date;
			Time = time;
			MachineName = machineName;
			AppDomainName = appDomainName;
			ProcessID = processID;
			ThreadID = threadID;
			ThreadName = threadName;
			ContextID = contextID;
			UserName = userName;
		}
	}
}
