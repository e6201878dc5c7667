using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using WelmeVio.Logging;
using WelmeVio.BA.Main;
using WelmeVio.Text;

namespace WelmeVio.BA.Exmerge.Exbackup
{
	#region Parser

	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	public class ExbackupParser : AbstractParser, IExbackupStatistics
	{
		#region Private Fields

		/// <summary>
		/// Maps a thread id to its live parser. The header parser is also stored here under its
		/// first thread id, so one entry may point at it instead of a processing parser.
		/// </summary>
		private Dictionary<int, ThreadParser> threadParsers; // hashtable for output-thread-parser indexed by thread id, primary used while parsing thread-id<>0
		/// <summary>
		/// Parsers that have finished or were force-finished. CompleteThreadParser and ForceFinish
		/// check Contains first, so each parser appears once.
		/// </summary>
		private List<ThreadParser> completedThreadParsers; // arraylist of completed thread-parsers, for enumaration, used while parsing thread-id=0 (or when thread has finished)
		private StringBuilder sanitizedLog; // sans progress lines
		/// <summary>
		/// The first parser ever created becomes the header parser, whatever thread id its first
		/// line had. Later lines with thread id 0 always go to it.
		/// </summary>
		private HeaderThreadParser headerThreadParser; // undecided output-thread-parser while waiting for "Started sessions #<n>, thread id <t>"
		private object lockMe;
		private uint totalFoldersProcessedCount;
		private uint totalItemsProcessedCount;
		private uint totalItemsWrittenCount;
		private uint totalItemsSkippedCount;
		private uint totalErrorItemsCount;
		/// <summary>
		/// Set only by ForceFinish: true when an unfinished dummy session was found before any
		/// unfinished real session.
		/// </summary>
		private bool isDummySessionIncomplete;

		#endregion

		#region Public Properties

		/// <summary>
		/// 
		/// </summary>
		public string SanitizedLog
		{
			get
			{
				return this.sanitizedLog.ToString();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public override StateEnum CurrentState
		{ // overall state is based on header parser state
			get
			{
				if (this.headerThreadParser == null)
				{
					return StateEnum.NotStarted;
				}
				return this.headerThreadParser.CurrentState;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private uint TotalItemsWrittenCount
		{
			get
			{
				return this.totalItemsWrittenCount;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private uint TotalErrorItemsCount
		{
			get
			{
				return this.totalErrorItemsCount;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public uint TotalFoldersProcessedCount
		{
			get
			{
				return this.totalFoldersProcessedCount;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public uint TotalItemsProcessedCount
		{
			get
			{
				return this.totalItemsProcessedCount;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public uint TotalItemsSuccessfulCount
		{
			get
			{
				return this.totalItemsWrittenCount + this.totalItemsSkippedCount;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public uint TotalItemsSkippedCount
		{
			get
			{
				return this.totalItemsSkippedCount;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public uint TotalItemsFailedCount
		{
			get
			{
				return this.totalErrorItemsCount;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public ExbackupErrorList ErrorMessages
		{
			get
			{
				if (this.headerThreadParser != null)
				{
					return this.headerThreadParser.ErrorMessages;
				}
				else
				{
					return new ExbackupErrorList();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public IExbackupMailboxStatistics[] MailboxesInProgress
		{
			get
			{
				return GetMailboxStatisticsFromParsers(new List<ThreadParser>(this.threadParsers.Values));
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public IExbackupMailboxStatistics[] CompletedMailboxes
		{
			get
			{
				return GetMailboxStatisticsFromParsers(this.completedThreadParsers);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string MapiSvcInfPath
		{
			get
			{
				if (this.headerThreadParser == null)
				{
					return null;
				}
				return this.headerThreadParser.MapiSvcInfPath;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string MapiDllPath
		{
			get
			{
				if (this.headerThreadParser == null)
				{
					return null;
				}
				return this.headerThreadParser.MapiDllPath;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string MapiVersion
		{
			get
			{
				if (this.headerThreadParser == null)
				{
					return null;
				}
				return this.headerThreadParser.MapiVersion;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string VersionString
		{
			get
			{
				if (this.headerThreadParser == null)
				{
					return null;
				}
				return this.headerThreadParser.VersionString;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsDummySessionStarted
		{ get
			{
				if (this.headerThreadParser == null)
				{
					return false;
				}
				return this.headerThreadParser.StartedDummySession;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsDummySessionIncomplete
		{
			get
			{
				return this.isDummySessionIncomplete;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsLastActionLongTermForAnySession
		{
			get
			{
				foreach (ThreadParser parser in this.threadParsers.Values)
				{
					if (parser.IsLastActionLongTerm)
					{
						return true;
					}
				}

				return false;
			}
		}

		#endregion

		#region Private Fields - Regular Expression

		/// <summary>
		/// Expects lines like "(I) 1a2b/message": a one-letter tag, a hex thread id, then the
		/// message text.
		/// </summary>
		private Regex logLineRegex = new Regex("\\((?<tag>[a-z])\\) (?<threadId>[0-9a-f]+)/(?<message>.+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		#endregion

		#region Constructors

		/// <summary>
		/// 
		/// </summary>
		public ExbackupParser()
		{
			this.headerThreadParser = null;
			this.threadParsers = new Dictionary<int, ThreadParser>();
			this.completedThreadParsers = new List<ThreadParser>();
			this.sanitizedLog = new StringBuilder();
			this.totalFoldersProcessedCount = 0;
			this.totalItemsProcessedCount = 0;
			this.totalItemsWrittenCount = 0;
			this.totalItemsSkippedCount = 0;
			this.totalErrorItemsCount = 0;
			this.isDummySessionIncomplete = false;
			this.lockMe = new object();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parser"></param>
		public ExbackupParser(ExbackupParser parser)
		{
			this.headerThreadParser = parser.headerThreadParser;
			this.threadParsers = new Dictionary<int, ThreadParser>(parser.threadParsers);
			foreach (ThreadParser threadParser in this.threadParsers.Values)
			{
				if (threadParser is ProcessingThreadParser)
				{
					((ProcessingThreadParser)threadParser).MailboxSummary += new MailboxSummaryEventHandler(this.ProcessingThreadParser_MailboxSummary);
				}
			}
			this.completedThreadParsers = new List<ThreadParser>(parser.completedThreadParsers);
			this.sanitizedLog = new StringBuilder(parser.sanitizedLog.ToString());
			this.totalFoldersProcessedCount = parser.totalFoldersProcessedCount;
			this.totalItemsProcessedCount = parser.totalItemsProcessedCount;
			this.totalItemsWrittenCount = parser.totalItemsWrittenCount;
			this.totalItemsSkippedCount = parser.totalItemsSkippedCount;
			this.totalErrorItemsCount = parser.totalErrorItemsCount;
			this.isDummySessionIncomplete = parser.isDummySessionIncomplete;
			this.lockMe = new object();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Parse one log line.
		/// </summary>
		/// <param name="logLine"></param>
		/// <returns></returns>
		public bool Parse(string logLine)
		{
			// Lines that miss the pattern are dropped, except an "Aborting this operation..."
			// line, which is passed on as a header line on thread 0.
			bool isBadLogLine = false;
			// parse log line
			Dictionary<string, string> matchedValues = TryParse(this.logLineRegex, logLine, "tag", "threadId", "message");
			if (matchedValues == null)
			{
				if (logLine.StartsWith("Aborting this operation..."))
				{
					isBadLogLine = true;
				}
				else
				{
					return true; // log line doesn't match expected pattern (ie. is a banner or rubbish line), ignore it
				}
			}

			// set defaults, incase regex fails -- because of bad log line
			int threadId;
			string message;
			string tag;
			if (isBadLogLine)
			{
				threadId = 0;
				message = logLine;
				// This tag is neither "E" nor "W", so the abort line is not filed as an error by
				// the thread parsers.
				tag = "(I)";
			}
			else // not a bad log line
			{
				// decode threadId and message
				int.TryParse(matchedValues["threadId"], NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out threadId);
				message = matchedValues["message"];

				tag = matchedValues["tag"];
			}

			bool ignoreLogLine = false;
			WelmeVio.Text.CStyleExpressions.CStyleMatch match;

			// FINDINGS: set tag to 'W' to be treated as warning with everything going (also in sanitized-log)
			if ((match = MyExbackupSection.ExbackupErrorParser.tableIsTooLarge.Match(message)) != null
				|| (match = MyExbackupSection.ExbackupErrorParser.publicFolderSubfolderOperationNotSupported.Match(message)) != null)
			{
				tag = "W";
			}

			// ignore?
			if (ignoreLogLine)
			{
				EventLog.LogDebug("Ignoring exbackup line", logLine);
				return true;
			}

			// log non-progress line
			this.sanitizedLog.AppendLine(logLine);

			// cleanup dummy thread?
			if (message.StartsWith("Dummy MMAPI session terminating"))
			{
				this.threadParsers.Remove(threadId);
				return true;
			}

			// check threadId != 0 for header line, thread-parser must exist!
			ThreadParser threadParser = GetThreadParser(threadId);

			bool parseResult = true;
			try
			{
				// A line that starts a second session on the same thread id makes the running
				// parser throw; it is completed and a fresh parser for that id reparses the same
				// line.
				parseResult = threadParser.Parse(tag, message);
			}
			catch (NewProcessingThreadParserRequiredException)
			{
				// it completed last thread parser...
				threadParser.ForceFinish();
				CompleteThreadParser(threadId, threadParser);

				// try another 'new' (undecided) one to store output based on the same threadId
				threadParser = GetThreadParser(threadId);

				// parse log line again
				parseResult = threadParser.Parse(tag, message);
			}

			// finish?
			if (parseResult == false)
			{
				// move it to completed-threads collection
				CompleteThreadParser(threadId, threadParser);
			}

			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		public override void ForceFinish()
		{
			// Only the first unfinished dummy session seen before any real unfinished session
			// marks the run incomplete. Once a real session is found unfinished, the flag is
			// cleared and later dummies are ignored.
			bool wasAnotherSessionAborted = false; // so really only 1 aborted session should exist per log, and this session's incompleteness will be irrelevant because the real/important session crashed

			lock (this.threadParsers)
			{
				foreach (ThreadParser parser in this.threadParsers.Values)
				{
					if (parser is ProcessingThreadParser)
					{
						ProcessingThreadParser processingParser = parser as ProcessingThreadParser;

						// Parsers already at Completed or later do not change the dummy flag but
						// are still force-finished and listed as completed.
						if (processingParser.CurrentState < StateEnum.Completed)
						{
							if (!wasAnotherSessionAborted && processingParser.IsDummy)
							{
								this.isDummySessionIncomplete = true;
							}
							else if (!processingParser.IsUnknown)
							{
								this.isDummySessionIncomplete = false;
								wasAnotherSessionAborted = true;
							}
						}

						// If no summary line was read, this still raises MailboxSummary, so
						// partial counts are added to the totals.
						processingParser.ForceFinish();

						// save into completed-threads, since they have not completed naturally
						if (this.completedThreadParsers.Contains(processingParser) == false)
						{
							this.completedThreadParsers.Add(processingParser);
						}
					}
				}
				// clear thread parsers
				this.threadParsers.Clear();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void NewRun()
		{
			// The totals, the live and completed parsers and the dummy flag are kept. Only the log
			// text and the header parser start over.
			if (this.sanitizedLog != null)
			{
				this.sanitizedLog = new StringBuilder();
			}

			this.headerThreadParser = null;
		}
		#endregion

		#region Private Methods - Thread Parsers

		/// <summary>
		/// 
		/// </summary>
		/// <param name="threadId"></param>
		/// <returns></returns>
		private ThreadParser GetThreadParser(int threadId)
		{
			lock (this.threadParsers)
			{
				// return master-parser  (otherwise sees now new thread)
				if (threadId == 0 && this.headerThreadParser != null)
				{
					return this.headerThreadParser;
				}

				// create header-parser if nerver existed  (should be first one created)
				if (this.headerThreadParser == null)
				{
					// The first line seen creates the header parser under its own thread id. Any
					// parser already stored under that id is replaced.
					this.headerThreadParser = new HeaderThreadParser(threadId);

					// save thread-parser for later resolution to 'real' parser after it changes identity to a 'real' mailbox processing parser
					if (this.threadParsers.ContainsKey(threadId))
					{
						this.threadParsers[threadId] = this.headerThreadParser;
					}
					else
					{
						this.threadParsers.Add(threadId, this.headerThreadParser);
					}

					return this.headerThreadParser;
				}

				// create processing-thread
				if (this.threadParsers.ContainsKey(threadId) == false)
				{
					// create parser
					ProcessingThreadParser processThreadParser = new ProcessingThreadParser(threadId);
					processThreadParser.MailboxSummary += new MailboxSummaryEventHandler(this.ProcessingThreadParser_MailboxSummary);
					// save thread-parser for later
					if (this.threadParsers.ContainsKey(threadId))
					{
						this.threadParsers[threadId] = processThreadParser;
					}
					else
					{
						this.threadParsers.Add(threadId, processThreadParser);
					}
					return processThreadParser;
				}
				return this.threadParsers[threadId];
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="threadId"></param>
		/// <param name="parser"></param>
		private void CompleteThreadParser(int threadId, ThreadParser parser)
		{
			// save into completed-threads, since they have completed parsing their log lines
			lock (this.threadParsers)
			{
				// thread finished? remove threadId out of hashtable, hence header-parse will have original threadId reassigned when this thread >restarts<
				// remove using header threadId (which may not have been parser.ThreadId=0, since it could've been reassigned)
				if (threadId == 0 && this.headerThreadParser != null && this.threadParsers.ContainsKey(this.headerThreadParser.ThreadId))
				{
					this.threadParsers.Remove(this.headerThreadParser.ThreadId);
				}
				else if (this.threadParsers.ContainsKey(threadId))
				{
					this.threadParsers.Remove(threadId);
				}

				// add to completed threads list
				if (this.completedThreadParsers.Contains(parser) == false)
				{
					this.completedThreadParsers.Add(parser);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected void ProcessingThreadParser_MailboxSummary(object sender, MailboxSummaryEventArgs args)
		{
			lock(this.lockMe)
			{
				this.totalFoldersProcessedCount += args.FoldersProcessed;
				this.totalItemsProcessedCount += args.ItemsProcessed;
				this.totalItemsWrittenCount += args.ItemsWritten;
				this.totalItemsSkippedCount += args.ItemsSkipped;
				this.totalErrorItemsCount += args.ErrorItems;
			}
		}

		/// <summary>
		/// Only parsers that implement mailbox statistics are returned, so the header parser is
		/// left out. An empty list gives an empty array.
		/// </summary>
		private static IExbackupMailboxStatistics[] GetMailboxStatisticsFromParsers(List<ThreadParser> parserList)
		{
			return parserList
				.FindAll(
					delegate(ThreadParser parser)
				{
					return parser is IExbackupMailboxStatistics;
				}
				).ConvertAll<IExbackupMailboxStatistics>(
					delegate(ThreadParser parser)
				{
					return parser as IExbackupMailboxStatistics;
				}
				).ToArray();
		}

		#endregion

		#region Private Methods - Utilities

		/// <summary>
		/// 
		/// </summary>
		/// <param name="regex"></param>
		/// <param name="logLine"></param>
		/// <param name="captureNames"></param>
		/// <returns></returns>
		public static Dictionary<string, string> TryParse(Regex regex, string logLine, params string[] captureNames)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();

			Match match = regex.Match(logLine);
			if (!match.Success)
			{
				return null;
			}

			for (int i = 0; i < captureNames.Length; i++)
			{
				string name = captureNames[i];
				bool isOptional = name.StartsWith("*");
				if (isOptional)
				{
					name = name.Substring(1);
				}

				// etract value
				Group group = match.Groups[name];

				// invalid? required name does not match (don't change state)
				if (!isOptional && (group == null || !group.Success))
				{
					return null;
				}

				// rewrite over existing?
				if (values.ContainsKey(name))
				{
					values[name] = group.Value;
				}
				else
				{
					values.Add(name, group.Value);
				}
			}

			return values;
		}

		#endregion

		#region Nested class definitions

		#region HeaderThreadParser

		/// <summary>
		/// 
		/// </summary>
		[Serializable]
		public class HeaderThreadParser : ThreadParser
		{
			#region Private Fields

			private string versionString;
			private string mapiSvcInfPath;
			private string mapiDll;
			private string mapiVersion;
			private string numSessionsString;
			private string latestSessionIndexString;
			private string latestThreadIdDecimalString;
			private bool startedDummySession;

			#endregion

			#region Public Properties

			/// <summary>
			/// 
			/// </summary>
			public string MapiDllPath
			{
				get
				{
					return this.mapiDll;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string MapiVersion
			{
				get
				{
					return this.mapiVersion;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string VersionString
			{
				get
				{
					return this.versionString;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public bool StartedDummySession
			{
				get
				{
					return this.startedDummySession;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public new ExbackupErrorList ErrorMessages
			{
				get
				{
					return this.errors.ConfigurationErrorMessages;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string MapiSvcInfPath
			{
				get
				{
					if (String.IsNullOrEmpty(this.mapiSvcInfPath))
					{
						return null;
					}
					return this.mapiSvcInfPath;
				}
				set
				{
					// Accepts either a file path or a folder that holds "MAPISVC.INF". For
					// example, "C:\\x" becomes "C:\\x\\MAPISVC.INF" if that file exists.
					if (File.Exists(value))
					{
						this.mapiSvcInfPath = value;
						return;
					}
					string fullName = Path.Combine(value, "MAPISVC.INF");

					if (Directory.Exists(value) && File.Exists(fullName))
					{
						this.mapiSvcInfPath = fullName;
						return;
					}

					// set if never assigned before
					if (String.IsNullOrEmpty(this.mapiSvcInfPath) || !File.Exists(this.mapiSvcInfPath))
					{
						this.mapiSvcInfPath = value;
					}
				}
			}

			#endregion

			#region Constructors

			/// <summary>
			/// 
			/// </summary>
			/// <param name="threadId"></param>
			public HeaderThreadParser(int threadId)
				: base(threadId)
			{
				this.errors = new HeaderErrors();
			}

			#endregion

			#region Public Methods

			/// <summary>
			/// 
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				return String.Format("Header Thread status {0}: {1}\n\t"
					+ "Mapi Version/Dll: {2}/{3}\n\t"
					+ "Num Mailboxes: {4}\n",
					this.CurrentState, this.versionString, this.mapiVersion, this.mapiDll, this.numSessionsString);
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="message"></param>
			/// <returns></returns>
			public override bool Parse(string tag, string message)
			{
				Dictionary<string, string> matchedValues;

				// header thread errors? (tags should all be 'W'arning
				if (tag == "E" || tag == "W")
				{
					// store errors
					this.errors.AddConfigurationErrorMessage(tag, message);

					// extract error details
					if ((matchedValues = TryParse(this.failure1Regex, message, "method", "problem")) != null
						|| (matchedValues = TryParse(this.failure2Regex, message, "method", "specificmethod", "problem")) != null)
					{
						OnConfigurationError(tag, message, matchedValues);
					}
					else
					{
						OnConfigurationError(tag, message, new Dictionary<string, string>());
					}

					// keep going, don't stop
					return true;
				}

				// version
				if (this.CurrentState == StateEnum.NotStarted && this.versionString == null)
				{
					if ((matchedValues = TryParse(this.versionRegex, message, "version")) != null)
					{
						this.versionString = matchedValues["version"];
						SetState(StateEnum.Configuring);
						return true; // keep going
					}
				}

				// catch mapisvc.inf path override?
				if (this.CurrentState < StateEnum.Configured && this.mapiSvcInfPath == null)
				{
					if ((matchedValues = TryParse(this.infRegex, message, "mapiSvcInfPath")) != null)
					{
						string infPath = matchedValues["mapiSvcInfPath"];
						// An inf line naming a missing file is consumed but stores nothing, so a
						// later inf line can still set the path.
						if (File.Exists(infPath))
						{
							this.MapiSvcInfPath = infPath;
							SetState(StateEnum.Configuring);
						}
						return true; // keep going
					}
				}

				// catch mapidll override?
				if (this.CurrentState < StateEnum.Configured && this.mapiDll == null)
				{
					if ((matchedValues = TryParse(this.mapiDllRegex, message, "mapiDll", "version")) != null)
					{
						this.mapiDll = matchedValues["mapiDll"];
						this.mapiVersion = matchedValues["version"];
						SetState(StateEnum.Configuring);
						return true; // keep going
					}
				}

				// try matching '<n> sessions configured'
				if (this.CurrentState < StateEnum.Processing && this.numSessionsString == null)
				{
					if ((matchedValues = TryParse(this.configuredRegex, message, "numSessions")) != null)
					{
						this.numSessionsString = matchedValues["numSessions"];
						SetState(StateEnum.Processing);
						return true; // keep going
					}
				}

				// try matching 'Starting session #<n>, thread id <t>'
				if ((matchedValues = TryParse(this.startingRegex, message, "sessionIndex", "threadIdDecimal")) != null)
				{
					this.latestSessionIndexString = matchedValues["sessionIndex"];
					this.latestThreadIdDecimalString = matchedValues["threadIdDecimal"];
					SetState(StateEnum.Processing);
					// keep going
					return true;
				}

				// dummy?
				if (TryParse(this.dummyRegex, message) != null)
				{
					this.startedDummySession = true;
					return true;
				}

				// all sessions complete?
				if (
					TryParse(this.endRegex, message) != null
					|| TryParse(this.endRegex1, message) != null
					)
				{
					SetState(StateEnum.Completed);
					return false;
				}

				// unknown header line, keep going
				OnIgnoredMessage(message);
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			public override void ForceFinish()
			{
			}

			#endregion

			#region Private Fields - Regular Expressions

			protected Regex versionRegex = new Regex("(?<exeName>.*) build of (?<version>.*) starting$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex mapiDllRegex = new Regex("Loaded (Exchange|Outlook) MAPI (DLL )?version (?<version>.*)\\: +\\\"(?<mapiDll>.*)\\\"$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex configuredRegex = new Regex("(?<numSessions>[-0-9.,]+) session(s)? configured", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex startingRegex = new Regex("Starting session #(?<sessionIndex>[-0-9.,]+), thread id (?<threadIdDecimal>[-0-9.,]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex endRegex1 = new Regex("All sessions completed", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex endRegex = new Regex("ExBackup terminating", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex infRegex = new Regex(" *MAPISVC.INF *[a-zA-Z0-9]*path (\\=|is) *\\\"(?<mapiSvcInfPath>.*)\\\"", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex dummyRegex = new Regex("Started dummy MMAPI session to nudge session stuck in HrDispatchNotifications", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			#endregion
		}

		#endregion

		#region NewProcessingThreadParserRequiredException

		/// <summary>
		/// 
		/// </summary>
		[Serializable]
		public class NewProcessingThreadParserRequiredException : ApplicationException
		{
			#region Constructors

			/// <summary>
			/// 
			/// </summary>
			public NewProcessingThreadParserRequiredException()
			{
			}

			#endregion
		}

		#endregion

		#region ProcessingThreadParser

		/// <summary>
		/// 
		/// </summary>
		[Serializable]
		public class ProcessingThreadParser : ThreadParser, IExbackupMailboxStatistics
		{
			#region Private Fields

			private string threadIndex;
			private Dictionary<string, string> parameters;
			private string mailboxName;
			private string mailboxLegacyDSN;
			private string currentFolderName;
			private string lastMessageId;
			private uint foldersProcessedCount;
			private uint itemsProcessedCount;
			private uint itemsWrittenCount;
			private uint itemsSkippedCount;
			private uint errorItemsCount;
			private bool overflowed;
			private bool isDummy;

			#endregion

			#region Public Static Fields

			protected static readonly string[] parameterNames = new string[]
			{
				"Operating Mode",
				"Output",
				"Including message classes",
				"Excluding message classes",
				"Excluding folders",
				"Filtering for earliest date-time",
				"Filtering latest date-time",
				"FixReg",
				"Server's Distinguished Name",
				"Input",
				"Including folders"
			};

			#endregion

			#region Private Properties

			/// <summary>
			/// 
			/// </summary>
			/// <param name="parameterIndex"></param>
			/// <returns></returns>
			private string GetParameterValue(int parameterIndex)
			{
				// try and get parameter name
				string parameterName = parameterNames[parameterIndex];

				// parameter doesn't exist
				if (this.parameters.ContainsKey(parameterName) == false)
				{
					return null;
				}

				// return value
				return this.parameters[parameterName];
			}

			#endregion

			#region Public Properties

			/// <summary>
			/// 
			/// </summary>
			public string OperatingMode
			{
				get
				{
					return GetParameterValue(0);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string OutputType
			{
				get
				{
					return GetParameterValue(1);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string IncludedMessageClasses
			{
				get
				{
					return GetParameterValue(2);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string ExcludedMessageClasses
			{
				get
				{
					return GetParameterValue(3);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string ExcludedFolders
			{
				get
				{
					return GetParameterValue(4);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string FilterMinDate
			{
				get
				{
					return GetParameterValue(5);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string FilterMaxDate
			{
				get
				{
					return GetParameterValue(6);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string FixReg
			{
				get
				{
					return GetParameterValue(7);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string ServerLegacyDSN
			{
				get
				{
					return GetParameterValue(8);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string InputType
			{
				get
				{
					return GetParameterValue(9);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string IncludedFolders
			{
				get
				{
					return GetParameterValue(10);
				}
			}

			/// <summary>
			/// Parsed from OutputType
			/// E.g. PST File "C:\Backups\mailbox.pst"
			/// </summary>
			public string OutputPath
			{
				get
				{
					if (this.OutputType == null)
					{
						return null;
					}
					// get quote open/close group indexes
					string[] parts = this.OutputType.Split('"');
					if (parts.Length < 2 || String.IsNullOrEmpty(parts[1]))
					{
						return null;
					}
					return parts[1];
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public bool IsDummy
			{
				get
				{
					return this.isDummy;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public bool IsUnknown
			{
				get
				{
					// && binds tighter than ||, so this is true when the session is a dummy, or
					// when it has neither a name nor a legacy DSN.
					return this.IsDummy || String.IsNullOrEmpty(this.mailboxName) && String.IsNullOrEmpty(this.MailboxLegacyDSN);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string MailboxName
			{
				get
				{
					if (!String.IsNullOrEmpty(this.mailboxName))
					{
						return this.mailboxName;
					}
					string legacyDSN = this.MailboxLegacyDSN;
					if (String.IsNullOrEmpty(legacyDSN))
					{
						return String.Format("<{0}>", CommonStrings.Unknown);
					}

					// strip to something readable
					if (!legacyDSN.Contains("="))
					{
						return legacyDSN;
					}
					// Keeps only the text after the last "=". For example,
					// "/o=Org/cn=Recipients/cn=jsmith" gives "jsmith".
					return legacyDSN.Substring(legacyDSN.LastIndexOf("=") + 1);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string MailboxLegacyDSN
			{
				get
				{
					return this.mailboxLegacyDSN;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string CurrentFolderName
			{
				get
				{
					return this.currentFolderName;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public string LastMessageId
			{
				get
				{
					return this.lastMessageId;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public uint FoldersProcessedCount
			{
				get
				{
					return this.foldersProcessedCount;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public uint ItemsProcessedCount
			{
				get
				{
					return this.itemsProcessedCount;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public uint ItemsSuccessfulCount
			{
				get
				{
					return this.itemsWrittenCount + this.itemsSkippedCount;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public uint ItemsFailedCount
			{
				get
				{
					return this.errorItemsCount;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public bool Overflowed
			{
				get
				{
					return this.overflowed;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public new ExbackupErrorList ErrorMessages
			{
				get
				{
					// configuration errors
					ExbackupErrorList errorMessages = this.errors.ConfigurationErrorMessages;

					// folder-related errors
					ProcessingErrors castErrors = this.errors as ProcessingErrors;
					foreach (string folderName in castErrors.FoldersWithErrors)
					{
						errorMessages.AddRange(castErrors[folderName]);
					}
					return errorMessages;
				}
			}

			#endregion

			#region Constructors

			/// <summary>
			/// 
			/// </summary>
			/// <param name="threadId"></param>
			public ProcessingThreadParser(int threadId)
				: base(threadId)
			{
				this.parameters = new Dictionary<string, string>();
				this.errors = new ProcessingErrors();
				this.foldersProcessedCount = 0;
				this.itemsProcessedCount = 0;
				this.itemsWrittenCount = 0;
				this.itemsSkippedCount = 0;
				this.errorItemsCount = 0;
			}

			#endregion

			#region Public Methods

			/// <summary>
			/// 
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				string parameterString = "";
				foreach (string parameterName in this.parameters.Keys)
				{
					parameterString += String.Format("{0}->{1}\n", parameterName, this.parameters[parameterName]);
				}
				parameterString = String.Join("\n\t\t", parameterString.Split('\n'));

				return String.Format("Processing Thread#{0} status {1}:\n\t"
					+ "Server: {2}\n\t"
					+ "Mailbox: {3}->{4}\n\t{5}\n\t"
					+ "Summary-processed={6},written={7},skipped={8},failed={9}",
					this.threadIndex, this.CurrentState, this.ServerLegacyDSN,
					this.mailboxName, this.mailboxLegacyDSN, this.OutputType,
					this.itemsProcessedCount, this.itemsWrittenCount, this.itemsSkippedCount, this.errorItemsCount
					);
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="message"></param>
			/// <returns></returns>
			public override bool Parse(string tag, string message)
			{
				// reset flags
				this.isLastActionLongTerm = false;

				Dictionary<string, string> matchedValues;

				// long-running indexing started?
				if (TryParse(this.indexingRegex, message) != null)
				{
					this.isLastActionLongTerm = true;
				}

				// processing thread errors? skip state checks
				if (tag == "E" || tag == "W")
				{
					// message service not found? ignore it on this thread
					if (TryParse(this.mspstnotfoundRegex, message) != null)
					{
						OnIgnoredMessage(message);
						return true; // ..and keep going
					}

					// extract failure extended details from this line
					if ((matchedValues = TryParse(this.failure1Regex, message, "method", "problem")) == null)
					{
						if ((matchedValues = TryParse(this.failure2Regex, message, "method", "specificmethod", "problem")) == null)
						{
							matchedValues = new Dictionary<string, string>();
						}
					}

					// if tag is a warning, and state is still before 'processing'
					if (this.CurrentState == StateEnum.GettingParameters)
					{
						SetState(StateEnum.Configuring);
					}

					// configuring/configured?
					if (this.CurrentState < StateEnum.Configured)
					{
						// store errors
						this.errors.AddConfigurationErrorMessage(tag, message);

						// raise configuration-error event
						OnConfigurationError(tag, message, matchedValues);
					}
					else // during processing
					{
						// convert to type we know...
						ProcessingErrors castErrors = this.errors as ProcessingErrors;

						castErrors.AddFolderErrorMessage(this.currentFolderName, tag, message);

						// raise folder-error event
						OnFolderError(this.currentFolderName, tag, message, matchedValues);
					}

					// keep going, don't stop
					return true;
				}

				// new session?
				if ((matchedValues = TryParse(this.threadIndexAndMailboxLegacyDSNRegex, message, "threadIndex", "mailboxLegacyDSN")) != null)
				{
					// already started? needs a new parser
					if (this.CurrentState != StateEnum.NotStarted)
					{
						// A processing parser holds exactly one session; a second "Session #n
						// created" line on the same thread id needs a new parser, which the outer
						// Parse creates and feeds this line again.
						throw new NewProcessingThreadParserRequiredException();
					}

					// check threadIndex already acquired
					if (this.threadIndex != null)
					{
						if (this.threadIndex != matchedValues["threadIndex"])
						{
							throw new ApplicationException("mismatched threadIndex (expected " + (this.threadIndex == null ? "NULL" : this.threadIndex) + ") while processing: " + message);
						}
					}

					// extract threadIndex
					if (this.threadIndex == null)
					{
						this.threadIndex = matchedValues["threadIndex"];
					}

					// check mailboxLegacyDSN already acquired
					if (this.mailboxLegacyDSN != null)
					{
						if (this.mailboxLegacyDSN != matchedValues["mailboxLegacyDSN"])
						{
							throw new ApplicationException("mismatched mailboxLegacyDSN (expected " + (this.mailboxLegacyDSN == null ? "NULL" : this.mailboxLegacyDSN) + ") while processing: " + message);
						}
					}

					// extract mailboxLegacyDSN
					if (this.mailboxLegacyDSN == null)
					{
						this.mailboxLegacyDSN = matchedValues["mailboxLegacyDSN"];
					}
					// change state
					SetState(StateEnum.GettingParameters);

					// keep going
					return true;
				}

				// get header arguments (lines with indentation are parameters* only parsed if/while in parsing-args state)
				if (this.CurrentState == StateEnum.GettingParameters)
				{
					// The name part is optional, so a line with no "name:" part gives an empty key
					// and is stored under "".
					if ((matchedValues = TryParse(this.parameterRegex, message, "paramName", "paramValue")) != null)
					{
						// rewrite over existing?
						if (this.parameters.ContainsKey(matchedValues["paramName"]))
						{
							this.parameters[matchedValues["paramName"]] = matchedValues["paramValue"];
						}
						else
						{
							this.parameters.Add(matchedValues["paramName"], matchedValues["paramValue"]);
						}

						// keep going
						return true;
					}
				}

				// get mailbox name
				if (this.CurrentState < StateEnum.Configured)
				{
					if ((matchedValues = TryParse(this.mailboxNameRegex, message, "mailboxName")) != null)
					{
						this.mailboxName = matchedValues["mailboxName"];

						SetState(StateEnum.Configured);
						return true;
					}
				}

				// dummy?
				if (this.CurrentState < StateEnum.Completed)
				{
					if ((matchedValues = TryParse(this.dummyStartRegex, message)) != null)
					{
						this.isDummy = true;
						return true;
					}
				}

				// folder?
				if (this.CurrentState < StateEnum.Completed)
				{
					if ((matchedValues = TryParse(this.folderNameRegex, message, "folderName", "num1", "num2", "num3")) != null)
					{
						#region name encoding re-mapping

						/* Folder names arrive as UTF-8 bytes that were read through the default ANSI code page.
						 * Convert the characters back to those bytes and decode them as UTF-8 again.
						 */
						// change unicode (char) to ascii chars representation (byte)
						char[] chars = matchedValues["folderName"].ToCharArray();
						byte[] utf8Bytes = System.Text.Encoding.Default.GetBytes(chars);

						// Convert to ansi representation back to string (intepretted as UTF-8)
						string folderName = System.Text.Encoding.UTF8.GetString(utf8Bytes);
						this.currentFolderName = folderName;

						#endregion

						// The three numbers are parsed but only passed to OnFolderChange. If they
						// fail to parse, each is 0.
						this.foldersProcessedCount++;
						uint num1, num2, num3;
						UInt32.TryParse(matchedValues["num1"], NumberStyles.Number, NumberFormatInfo.InvariantInfo, out num1);
						UInt32.TryParse(matchedValues["num2"], NumberStyles.Number, NumberFormatInfo.InvariantInfo, out num2);
						UInt32.TryParse(matchedValues["num3"], NumberStyles.Number, NumberFormatInfo.InvariantInfo, out num3);

						// change state
						SetState(StateEnum.Processing);

						// re-raise event
						OnFolderChange(this.currentFolderName, num1, num2, num3);

						// keep going
						return true;
					}
				}

				// key item
				if (this.CurrentState < StateEnum.Completed)
				{
					if ((matchedValues = TryParse(this.writingMessageIdRegex, message, "messageId")) != null)
					{
						this.lastMessageId = matchedValues["messageId"];
						this.itemsProcessedCount++;
						this.itemsWrittenCount++;

						// change state
						SetState(StateEnum.Processing);

						// re-raise event
						OnMessageIdChange(this.lastMessageId, false);

						// keep going
						return true;
					}
				}

				// skipping message
				if (this.CurrentState < StateEnum.Completed)
				{
					// The first match only tests the line. The second reads messageId, which may
					// be empty, because the id is optional in the pattern.
					if ((matchedValues = TryParse(this.skippingMessageIdRegex, message)) != null)
					{
						if ((matchedValues = TryParse(this.skippingMessageIdRegex, message, "messageId")) != null)
						{
							this.lastMessageId = matchedValues["messageId"];
						}

						this.itemsProcessedCount++;
						this.itemsSkippedCount++;

						// change state
						SetState(StateEnum.Processing);

						// re-raise event
						OnMessageIdChange(this.lastMessageId, true);

						// keep going
						return true;
					}
				}

				// pst
				if (this.CurrentState < StateEnum.Completed)
				{
					if ((matchedValues = TryParse(this.overflowRegex, message)) != null)
					{
						this.overflowed = true;

						// change state
						SetState(StateEnum.Processing);

						// keep going
						return true;
					}
				}

				// thread dies (prior to processing complete, it cleanly ends the exbackup.exe session)
				if ((matchedValues = TryParse(this.threadDiesRegex, message, "threadIndex")) != null)
				{
					if (this.threadIndex != null)
					{
						if (this.threadIndex != matchedValues["threadIndex"])
						{
							throw new ApplicationException("mismatched threadIndex (expected " + (this.threadIndex == null ? "NULL" : this.threadIndex) + ") while processing: " + message);
						}
					}

					// extract threadIndex
					if (this.threadIndex == null)
					{
						this.threadIndex = matchedValues["threadIndex"];
					}

					// change state
					SetState(StateEnum.Completed);

					// keep going
					return true;
				}

				// clean up stuck thread:	"Dummy MMAPI session terminating."
				if (this.CurrentState < StateEnum.Completed)
				{
					if ((matchedValues = TryParse(this.dummyFinishRegex, message)) != null)
					{
						// change state
						SetState(StateEnum.Completed);

						// keep going
						return true;
					}
				}

				// logged line summary
				if ((matchedValues = TryParse(this.threadSummaryRegex, message, "itemsProcessedCount", "itemsWrittenCount", "itemsSkippedCount", "errorItemsCount")) != null)
				{
					// decode summary
					UInt32.TryParse(matchedValues["itemsProcessedCount"], NumberStyles.Number, NumberFormatInfo.InvariantInfo, out this.itemsProcessedCount);
					UInt32.TryParse(matchedValues["itemsWrittenCount"], NumberStyles.Number, NumberFormatInfo.InvariantInfo, out this.itemsWrittenCount);
					UInt32.TryParse(matchedValues["itemsSkippedCount"], NumberStyles.Number, NumberFormatInfo.InvariantInfo, out this.itemsSkippedCount);
					UInt32.TryParse(matchedValues["errorItemsCount"], NumberStyles.Number, NumberFormatInfo.InvariantInfo, out this.errorItemsCount);

					// finish this section:		"<#> items processed, <#> items written, <#> items skipped, <#> error items"
					SetState(StateEnum.Summarised);

					// The totals get these counts only once per parser. ForceFinish skips a second
					// report once the state is Summarised.
					OnMailboxSummary();

					// stop/finished processes after summary
					return false;
				}

				// unknown header line
				OnIgnoredMessage(message);

				// keep going
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			public override void ForceFinish()
			{
				// A parser that never read its summary line still reports its running counts, so
				// aborted sessions are counted.
				if (this.CurrentState != StateEnum.Summarised)
				{
					OnMailboxSummary();
				}
			}

			#endregion

			#region Event Handlers raiser/dispatchers

			/// <summary>
			/// 
			/// </summary>
			/// <param name="folderName"></param>
			/// <param name="num1"></param>
			/// <param name="num2"></param>
			/// <param name="num3"></param>
			protected virtual void OnFolderChange(string folderName, uint num1, uint num2, uint num3)
			{
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="messageId"></param>
			protected virtual void OnMessageIdChange(string messageId, bool skipping)
			{
			}

			/// <summary>
			/// 
			/// </summary>
			[field: NonSerialized]
			public event MailboxSummaryEventHandler MailboxSummary;

			/// <summary>
			/// 
			/// </summary>
			protected virtual void OnMailboxSummary()
			{
				if (this.MailboxSummary != null)
				{
					// The errors object is passed as it is, not copied, so later errors on this
					// parser also show up in what the handlers hold.
					this.MailboxSummary(this, new MailboxSummaryEventArgs(this.mailboxName, this.mailboxLegacyDSN, this.foldersProcessedCount, this.itemsProcessedCount, this.itemsWrittenCount, this.itemsSkippedCount, this.errorItemsCount, errors));
				}
			}

			/// <summary>
			/// 
			/// </summary>
			[field: NonSerialized]
			public event FolderErrorEventHandler FolderError;

			/// <summary>
			/// 
			/// </summary>
			/// <param name="tag"></param>
			/// <param name="errorMessage"></param>
			protected virtual void OnFolderError(string folderName, string tag, string errorMessage, Dictionary<string, string> messageValues)
			{
				if (this.FolderError != null)
				{
					this.FolderError(this, new FolderErrorEventArgs(folderName, tag, errorMessage, messageValues));
				}
			}

			#endregion

			#region Private Fields - Regular Expressions

			protected Regex threadIndexAndMailboxLegacyDSNRegex = new Regex("Session #(?<threadIndex>[-0-9.,]+) created for mailbox: +(?<mailboxLegacyDSN>.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex parameterRegex = new Regex("((?<paramName>[^:]+)\\:)? +(?<paramValue>.+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex mailboxNameRegex = new Regex("Opened Exchange (Mailbox for|Public Store) \\\"(?<mailboxName>.*)\\\"$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex folderNameRegex = new Regex("Processing folder\\: +\\\"(?<folderName>.*)\\\" \\((?<num1>[-0-9.,]+)\\/(?<num2>[-0-9.,]+)\\/(?<num3>[-0-9.,]+)\\)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex writingMessageIdRegex = new Regex("(Writing|Updating|Overwriting|Adding)( (new|missing)(\\(\\?\\))?)? (?<itemOrWhat>.+) +(?<messageId>.+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex skippingMessageIdRegex = new Regex("Skipping( soft-deleted)?( unchanged)? (?<itemOrWhat>.+)( unchanged since last backup)?( +(?<messageId>.*))?$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex threadDiesRegex = new Regex("Session #(?<threadIndex>[-0-9.,]+) terminated", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex threadSummaryRegex = new Regex("(?<itemsProcessedCount>[-0-9.,]+) items processed, (?<itemsWrittenCount>[-0-9.,]+) items written, (?<itemsSkippedCount>[-0-9.,]+) items skipped, (?<errorItemsCount>[-0-9.,]+) error items", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex dummyStartRegex = new Regex("Dummy MMAPI session starting", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex dummyFinishRegex = new Regex("Dummy MMAPI session terminating", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex overflowRegex = new Regex("Creating new overflow PST on file  \\\"(?<overflowFilename>.*)\\\"", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex mspstnotfoundRegex = new Regex("CreateMsgService(\\\"[^\"]+\\\") returned MAPI_E_NOT_FOUND", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			protected Regex indexingRegex = new Regex("Starting indexing of previously exported items", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			#endregion
		}

		#endregion

		#region Abstract ThreadParser

		/// <summary>
		/// 
		/// </summary>
		[Serializable]
		public abstract class ThreadParser : AbstractParser
		{
			#region Private Fields

			protected int threadId;
			protected ExbackupErrors errors;
			protected bool isLastActionLongTerm;
			#endregion

			#region Public Properties

			/// <summary>
			/// 
			/// </summary>
			public int ThreadId
			{
				get
				{
					return this.threadId;
				}
			}

			/// <summary>
			/// 
			/// </summary>
			public bool IsLastActionLongTerm
			{
				get
				{
					return this.isLastActionLongTerm;
				}
			}

			#endregion

			#region Constructors

			/// <summary>
			/// 
			/// </summary>
			public ThreadParser(int threadId)
			{
				this.threadId = threadId;
			}

			#endregion

			#region State library

			/// <summary>
			/// Called when the parser state changes.
			/// </summary>
			/// <param name="previousState">The previous state.</param>
			/// <param name="newState">The new state.</param>
			protected override void OnStateChanged(StateEnum previousState, StateEnum newState)
			{
				base.OnStateChanged(previousState, newState);
			}

			#endregion

			#region Event Handlers raiser/dispatchers

			/// <summary>
			/// Shared event.
			/// </summary>
			[field: NonSerialized]
			public event ConfigurationErrorEventHandler ConfigurationError;

			/// <summary>
			/// Raises the <see cref="ConfigurationError"/> event.
			/// </summary>
			/// <param name="tag"></param>
			/// <param name="errorMessage">The error.</param>
			protected virtual void OnConfigurationError(string tag, string errorMessage, Dictionary<string, string> messageValues)
			{
				if (this.ConfigurationError != null)
				{
					this.ConfigurationError(this, new ConfigurationErrorEventArgs(tag, errorMessage, messageValues));
				}
			}

			#endregion

			#region Public Methods

			/// <summary>
			/// 
			/// </summary>
			/// <param name="message"></param>
			/// <returns></returns>
			public abstract bool Parse(string tag, string message);

			#endregion

			#region Private Fields - Regular Expressions

			/// <summary>
			/// Matches "Method: Failure..." or "Method: Error...". The method is everything before
			/// the first colon.
			/// </summary>
			protected Regex failure1Regex = new Regex("(?<method>[^:]+)\\: +(?<problem>(Failure|Error).*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			/// <summary>
			/// Matches "Method: X failed" and stores X as specificmethod. A line with both forms is
			/// taken by failure1Regex first.
			/// </summary>
			protected Regex failure2Regex = new Regex("(?<method>[^:]+)\\: +(?<problem>(?<specificmethod>.*) failed)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			#endregion
		}

		#endregion

		#endregion Nested class definitions
	}

	#endregion
}
