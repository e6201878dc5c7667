namespace WelmeVio.Logging.ContextLogger {
	using System;
	using System.Text;
	using System.Collections;
	using System.Runtime.Remoting.Messaging;

	[Serializable]
	public class LogSinkBase : IMessageSink {
		private ILogbook m_Logbook;
		protected  bool m_CacheHelper = false;
		protected  bool m_Cached = false;

		protected  ObjectAccessTypes m_LogOption;
		protected  IMessageSink m_NextSink;
		public IMessageSink NextSink	{get{return m_NextSink;}}

		/// <summary> 
		/// Constructor  
		/// </summary>
		/// <param name="nextSink">Next sink to be executed</param>
		/// <param name="logOption">Type of logging to be performed</param>
		public LogSinkBase(IMessageSink nextSink, ObjectAccessTypes logOption, bool cached, bool cacheHelper) {
			m_Cached = cached;
			m_LogOption = logOption;
			m_NextSink = nextSink;
			m_Logbook = Logbook.CreateLogbook();
			m_CacheHelper = cacheHelper;
		}
		
		
		public virtual IMessage SyncProcessMessage(IMessage msg) {
			return (IMethodReturnMessage) m_NextSink.SyncProcessMessage(msg);
		}

		public virtual IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink) {
			return m_NextSink.AsyncProcessMessage((IMessage) msg, replySink);
		}

		///<summary>Logs a request</summary>
		protected void LogRequest( IMethodMessage msg) {
			ObjectAccessDetail oad = new ObjectAccessDetail(msg);
			LogbookEntry le = new LogbookEntry(oad);

			if ( ! m_CacheHelper ) {
				// Skips calls on types in the WelmeVio.Logging namespace so the logging classes do
				// not log themselves.
				if ( le.ObjectAccessDetail.TypeName.StartsWith("WelmeVio.Logging.") ) return;
				DoLogging(le);
			}


			if ( m_CacheHelper ) {
				
				// when used via cache helper the message sink must handle calling cache helper methods
				switch (msg.MethodName) {
					case "Purge":
						
					break;
					case "Dump":
						
					break;
					case "DumpToFile":
						
					break;
					case "AddEntry":
						try {
							// InArgs[0] is the entry passed to LogCacheHelper.AddEntry; any
							// failure is swallowed so it never reaches the caller.
							DoLogging((LogbookEntry)((IMethodCallMessage) msg).InArgs[0]);
						} catch (Exception) {
						}
					break;
				}
			}
		}

		///<summary>Logs a reply</summary>
		protected IMethodReturnMessage LogReply(IMethodReturnMessage msg) {
			if (msg.Exception != null) {
				ObjectAccessDetail oad = new ObjectAccessDetail(msg);
				ExceptionDetail ed = new ExceptionDetail(msg == null ? null : msg.Exception);
				LogbookEntry le = new LogbookEntry(oad, ed);
				
				if ( ! m_CacheHelper ) 
					DoLogging(le);
			} 
			
			// LogCacheHelper methods have empty bodies, so the cache work for Purge, Dump and
			// DumpToFile is done here, after the call returns.
			if ( m_CacheHelper ) {
				
				// when used via cache helper the message sink must handle calling cache helper methods
				
				StringBuilder sb = null;
				MethodReturnMessageWrapper mrm = null;
				string fileName;
				
				switch (msg.MethodName) {
					case "Purge":
						mrm = new MethodReturnMessageWrapper(msg);
                        try {
							PurgeCache();
						} catch (Exception ex) {
							mrm.Exception = ex;
							msg = mrm;
						}
					break;
					case "Dump":
						mrm = new MethodReturnMessageWrapper(msg);
						try {
							mrm.ReturnValue = DumpCache();
						} catch (Exception ex) {
							mrm.Exception = ex;
						}
						msg = mrm;
					break;
					case "DumpToFile":
						sb = DumpCache();
						mrm = new MethodReturnMessageWrapper(msg);
						fileName = null;
						try {
							fileName = Logbook.DumpToFile(sb);
						} catch (Exception ex) {
							mrm.Exception = ex;
						}
						mrm.ReturnValue = fileName;
						msg = mrm;
					break;
				}
			}
			
			return msg;
		}

		///<summary>
		/// Performs the actually logging via logbook
		/// </summary>
		private void DoLogging(LogbookEntry logbookEntry) {
			// Cache-helper sinks log every entry; other sinks log only entries whose access type
			// shares a bit with m_LogOption.
			if ( m_CacheHelper || ( ( m_LogOption & logbookEntry.ObjectAccessDetail.ObjectAccessType ) > 0 ) ) {
				// load into cache
				lock (Cache.SyncRoot) {
					// The queue holds at most 500 entries. At 500, the oldest is dropped before
					// the new one is added, so the count stays at 500.
					if (Cache.Count >= MaxQueueSize) {
						while ( Cache.Count >= MaxQueueSize )
							Cache.Dequeue();
						Cache.TrimToSize();
					}
					Cache.Enqueue(logbookEntry);
				}
				// Cached sinks pass entries to the logbook only when DumpCache drains the queue.
				if ( ! m_Cached ) {
					m_Logbook.AddEntry(logbookEntry);
				}
			}
		}
		
		
		///<summary>
		/// Purge the cache
		/// </summary>
		public void PurgeCache() {
			lock (Cache.SyncRoot) {
				Cache.Clear();
			}
		}
		
		
		///<summary>
		/// Moves the cached entries to the logbook and returns their summaries
		/// </summary>
		public StringBuilder DumpCache() {
			StringBuilder sb = new StringBuilder();
			int i = 1;
			lock (Cache.SyncRoot) {
				while( Cache.Count > 0 ) {
					LogbookEntry entry = (LogbookEntry) Cache.Dequeue();

					m_Logbook.AddEntry(entry);

					sb.Append(entry.GetLineSummary(i++) + Environment.NewLine);
				}
				Cache.TrimToSize();
			}
			return sb;
		}

		/// <summary>
		/// Static, so all sinks in the AppDomain share one queue. The synchronized wrapper guards
		/// single calls only, so check-then-dequeue sequences lock SyncRoot.
		/// </summary>
		private static Queue Cache;

		private static readonly int MaxQueueSize = 500; // max number entries to store

		static LogSinkBase() {
			Queue nonSynchronized = new Queue(MaxQueueSize);
			Cache = Queue.Synchronized(nonSynchronized);
		}
	}
}
