/*
 * Sends each log event or error to a fixed set of loggers: a logging daemon proxy reached over
 * IPC, a debug log and a console log. The set is built once per process by reflection in the
 * static constructor and is shared by all instances. Both logging methods try every logger in turn
 * and keep only the first failure. If any logger failed, they then write one summary plus that
 * failure to the alternate log. Errors always get an execution trace file attached, while events
 * get one only on request.
 */
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons.StandardLogging;

using System;

namespace WelmeVio.Logging.ContextLogger
{
	/// <summary>
	/// Handles multiple instances of IEventLogger for the ContextLogger.
	/// </summary>
	internal class ContextEventLogEngine : IEventLogEngine
	{
		/// <summary>
		/// Shared by every instance. An entry is null when its type could not be created, which is
		/// why the logging loops skip null entries.
		/// </summary>
		private static IEventLogger[] loggers;

		static ContextEventLogEngine()
		{
			loggers = new IEventLogger[]
				{
					ConstructIEventLogger(
						typeof(StandardLoggingDaemonProxy),
						new Type[]{typeof(ICommandInvoker)}, 
						new object[]{new StandardLoggingDaemonCommandInvoker(new IpcConnectionSpecification())}),

					ConstructIEventLogger(typeof(DebugLog)),
					ConstructIEventLogger(typeof(ConsoleLog))
				};
		}

		/// <summary>
		/// Logs an event to each of the loggers.
		/// </summary>
		public void LogEvent(EventLevel level, string category, string title, string description, string[] attachments, bool dumpExecutionTrace)
		{
			bool loggingFailed = false;
			Exception logException = null;

			if(dumpExecutionTrace)
				DumpExecutionTraceToAttachments(ref description, ref attachments);

			// A failing logger does not stop the others. Only the first exception is kept, as the
			// reason reported afterwards.
			foreach(IEventLogger logger in Loggers)
				if(logger != null)
					try
					{
						// Events carry no error number or exception, so an empty string and null
						// fill those arguments.
						logger.AddEvent(level.ToString(), category, title, description, "", null, attachments);
					}
					catch(Exception ex)
					{
						loggingFailed = true;
						if(logException == null)
							logException = ex;
					}

			if(loggingFailed)
				WriteToAlternateLogInstead(level, category, title, description, attachments, logException);
		}

		private static void WriteToAlternateLogInstead(EventLevel level, string category, string title, string description, string[] attachments, Exception reason)
		{
			// The entry summary is rebuilt with id 0 and no error number or exception, matching
			// what the event loggers were given.
			string defaultMessage = "Couldn't write log entry for:" + Environment.NewLine + StandardLogEntry.StartString + Environment.NewLine + new StandardLogEntry(0, level.ToString(), category, title, description, null, null, attachments).GetLineSummary() + Environment.NewLine;
			defaultMessage += Environment.NewLine + "*********Reason:**********" + Environment.NewLine + reason.ToString();
			EventLog.AlternateLog("ContextEventLogEngine", defaultMessage);
		}

		public void LogError(ErrorLevel level, string errorNumber, Exception exception, string category, string title, string description, string[] attachments)
		{
			bool loggingFailed = false;
			Exception logException = null;

			// Attach execution trace.
			DumpExecutionTraceToAttachments(ref description, ref attachments);

			foreach(IEventLogger logger in Loggers)
				if(logger != null)
					try
					{
						logger.AddEvent(level.ToString(), category, title, description, errorNumber, exception, attachments);
					}
					catch(Exception ex)
					{
						loggingFailed = true;
						if(logException == null)
							logException = ex;
					}

			// The logbook is written in addition to the loggers, and its failure is counted in the
			// same way.
			try
				{
				Logbook.AddEvent(level.ToString(), title, description, errorNumber, exception);
				}
			catch(Exception ex)
				{
				loggingFailed = true;
				if(logException == null)
					logException = ex;
				}

			if(loggingFailed)
				WriteToAlternateLogInstead(level, errorNumber, exception, category, title, description, attachments, logException);
		}

		private static void WriteToAlternateLogInstead(ErrorLevel level, string errorNumber, Exception exception, string category, string title, string description, string[] attachments, Exception reason)
		{
			string defaultMessage = "Couldn't write log entry for:" + Environment.NewLine + StandardLogEntry.StartString + Environment.NewLine + new StandardLogEntry(0, level.ToString(), category, title, description, errorNumber, exception, attachments).GetLineSummary() + Environment.NewLine;
			defaultMessage += Environment.NewLine + "*********Reason:**********" + Environment.NewLine + reason.ToString();
			EventLog.AlternateLog("ContextEventLogEngine", defaultMessage);
		}

		public IEventLogger[] Loggers
		{
			get
			{
				// Returns a shallow copy, so callers cannot replace entries in the shared array,
				// though the logger objects themselves are still shared.
				return (IEventLogger[])loggers.Clone();
			}
		}

		private static IEventLogger ConstructIEventLogger(Type logger)
		{
			return ConstructIEventLogger(logger, null, null);
		}

		/// <summary>
		/// Without constructor types, a public static parameterless GetInstance is used if present;
		/// otherwise the public parameterless constructor is used. With types, the matching
		/// constructor is invoked with the given values. Any exception, including one caused by a
		/// missing member, is written to the alternate log and null is returned instead.
		/// </summary>
		private static IEventLogger ConstructIEventLogger(Type logger, Type[] constructorTypes, object[] constructorValues)
		{
			IEventLogger eventLogger = null;

			try
			{
				// Constructor is not defined
				if(constructorTypes == null)
				{
					// Check for static method GetInstance
					System.Reflection.MethodInfo getInstance = logger.GetMethod("GetInstance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, new Type[]{}, null);

					// If GetInstance exists, call it
					if(getInstance != null)
						eventLogger = (IEventLogger)getInstance.Invoke(null, null);
						// Otherwise call the default constructor
					else
					{
						System.Reflection.ConstructorInfo defaultConstructor = logger.GetConstructor(new Type[]{});

						eventLogger = (IEventLogger)defaultConstructor.Invoke(null);
					}
				}
					// Constructor is defined
				else
				{
					System.Reflection.ConstructorInfo constructor = logger.GetConstructor(constructorTypes);

					eventLogger = (IEventLogger)constructor.Invoke(constructorValues);
				}
			}
			catch(Exception ex)
			{
				EventLog.AlternateLog("ContextEventLogEngine", ex.ToString());
			}

			return eventLogger;
		}

		/// <summary>
		/// Writes the contents of the LogCache to a file and appends a file attachment.
		/// </summary>
		private static void DumpExecutionTraceToAttachments(ref string description, ref string[] attachments)
		{
			// Write execution trace from LogCache to a file
			string output = null;

			// If dumping fails, output stays null and a warning is added to the description, and
			// that null path is still appended below.
			try { output = new LogCacheHelper().DumpToFile(); }

			// No execution trace
			catch(Exception ex)
			{
				// Don't throw error dumping exeception trace, but do note the exception.
				description = description == null
					? "" : description + Environment.NewLine + Environment.NewLine;
				description += "WARNING: Unable to attach execution trace (" + ex.Message + ")";
			}

			// Add file to description
			if(attachments == null)
				attachments = new string[]{output};
			else
			{
				// Grows the array by one and puts the trace path last: two attachments become
				// three, with the path at index 2.
				string[] twoIsALot = (string[])attachments.Clone();
				attachments = new string[twoIsALot.Length + 1];
				twoIsALot.CopyTo(attachments, 0);
				attachments[twoIsALot.GetUpperBound(0) + 1] = output;
			}
		}
	}
}
