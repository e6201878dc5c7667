/*
 * Extension methods that send debug, verbose, error, alternate and audit messages to EventLog.
 * Each message gets the caller's line number, and error and alternate messages also get the
 * caller's file name. The category is taken from the caller object when it implements ILogCategory
 * or ILoggable, and is joined with the calling member name. Verbose calls take a delegate, so the
 * message is only built when verbose logging is on.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using WelmeVio.Text;

namespace WelmeVio.Logging
{
	public static class LoggingHelper
	{
		//
		// VERBOSE LOGGING RELATED
		//
		public static void LogVerbose(Func<string> messageProvider, [CallerMemberName] string category = "", [CallerLineNumber] int lineNumber = 0)
		{
			// Calls the extension overload on an empty string, which implements neither category
			// interface, so the category becomes just the calling member name.
			obj().LogVerbose(messageProvider, category, lineNumber);

			object obj()
			{
				return "";
			}
		}
		public static void LogVerbose(this object obj, Func<string> messageProvider, [CallerMemberName] string category = "", [CallerLineNumber] int lineNumber = 0)
		{
			// Returning before the delegate is invoked means the message text is never built while
			// verbose logging is off.
			if (!EventLog.VerboseLoggingEnabled || messageProvider == null) return;
			
			EventLog.LogDebugVerbose(GetCategory(obj, category), messageProvider() + $" /{lineNumber}");
		}
		/// <summary>
		/// messageProvider passes 'category' within.
		/// Is a work-around to bypass argument resolution order, which is been restricted to 
		/// have `Attribute`s beforehand like: [CallerMemberName]string category = "", ...
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="messageProvider"></param>
		/// <param name="category"></param>
		/// <param name="lineNumber"></param>
		public static void LogVerbose(this object obj, Func<string, string> messageProvider, [CallerMemberName] string category = "", [CallerLineNumber] int lineNumber = 0)
		{
			if (!EventLog.VerboseLoggingEnabled || messageProvider == null) return;

			// The member name is handed to the delegate instead of the category, so the category
			// here comes only from obj.
			EventLog.LogDebugVerbose(GetCategory(obj, string.Empty), messageProvider(category) + $" /{lineNumber}");
		}

		public static void LogDebug(this object obj, string message, [CallerMemberName] string category = "", [CallerLineNumber] int lineNumber = 0)
		{
			message += $" /{lineNumber}";

			EventLog.LogDebug(GetCategory(obj, category), message);
		}
		public static void LogError(this object obj, string message, Exception e = null, ErrorLevel errorLevel = ErrorLevel.Warning, string errorNumber = "", [CallerMemberName] string category = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			callerFilePath = Path.GetFileName(callerFilePath);
			message += $" {callerFilePath}/{lineNumber}";

			EventLog.LogError(errorLevel, GetCategory(obj, category), errorNumber, message, e);
		}
		public static void LogError(this Exception exception, string message = "", ErrorLevel errorLevel = ErrorLevel.Warning, [CallerMemberName] string category = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			// The null caller object leaves the category as the calling member name alone.
			LogError(null, message, exception, errorLevel, "", category, callerFilePath, lineNumber);
		}
		public static void AlternateLog(this object obj, string message, [CallerMemberName] string category = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			callerFilePath = Path.GetFileName(callerFilePath);
			message += $" {callerFilePath}/{lineNumber}";

			EventLog.AlternateLog(GetCategory(obj, category), message);
		}
		public static void AlternateLog(this object obj, string message, Exception e, [CallerMemberName] string category = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			// The exception's text goes in before the file and line suffix, so the suffix ends the
			// message.
			message += $"\nError:\n{e}\n\n"; 
			callerFilePath = Path.GetFileName(callerFilePath);
			message += $" {callerFilePath}/{lineNumber}";

			EventLog.AlternateLog(GetCategory(obj, category), message);
		}
		/// <summary>
		/// obj is not used; it only lets the method be called as an extension on any object.
		/// </summary>
		public static void LogAudit(this object obj, string message)
		{
			EventLog.LogAudit(message);
		}
		public static void LogAudit(this object obj, string message, string userName = null, string processName = null, int processId = 0)
		{
			EventLog.LogAudit(message, userName, processName, processId);
		}
		private static string GetCategory(object callerObject, string callerMember)
		{
			// ILogCategory takes precedence over ILoggable when an object implements both.
			var category = (callerObject as ILogCategory)?.Category ?? (callerObject as ILoggable)?.LogCategory?.Category;
			if (category.IsNullOrWhiteSpace())
			{
				category = callerMember;
			}
			else if (!callerMember.IsNullOrWhiteSpace())
			{
				// For example, category "Jobs" from member "Save" gives "Jobs.Save". With no
				// object category the result is just "Save", and an empty member name leaves
				// "Jobs".
				category = category + "." + callerMember;
			}
			return category ?? string.Empty;
		}
	}
}
