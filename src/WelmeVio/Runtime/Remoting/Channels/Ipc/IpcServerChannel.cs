using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using AppModule.InterProcessComm;
using AppModule.NamedPipes;
using WelmeVio.Logging;
using IDesign.Threading;

namespace WelmeVio.Runtime.Remoting.Channels.Ipc
{
	/// <summary>
	/// The IpcServerChannel class is a custom server channel
	/// that functions like an HttpServerChannel,
	/// except that communication is done via named pipes
	/// instead of TCP/IP
	/// </summary> 
    [Serializable]
	public class IpcServerChannel : IChannelReceiver, IDisposable 
	{
		ChannelDataStore m_DataStore;
		IServerChannelSinkProvider m_SinkProvider;
		IpcServerChannelSink m_Sink;
		
		Thread m_ListeningThread;
		
		private string m_ChannelName = IpcChannelHelper.PipeName;
		private int m_ChannelPriority = 1;
		/// <summary>
		/// -1 means not configured. Only a positive value from the "numthreads" property produces
		/// listening threads.
		/// </summary>
		private int m_NumThreads = -1;
		
		// Default constructor
		public IpcServerChannel() 
		{
			// With m_NumThreads still -1, Init builds the chain and the data store, but
			// StartListening starts no threads.
			this.Init();
		}

		// This is the constructor that we use to support the registration
		// of named channels
        public IpcServerChannel(IDictionary properties, IServerChannelSinkProvider provider) 
		{
			// Process any properties that the user has defined for the channel.
			if (properties != null)
			{
				foreach (DictionaryEntry property in properties)
				{
					switch((string)property.Key)
					{
						case "name":
							this.m_ChannelName = (string)property.Value;
							break;

						case "priority":
							this.m_ChannelPriority = Convert.ToInt32(property.Value);
							break;
						
						case "numthreads":
							// The value must be a string, and int.Parse throws for non-numeric
							// text.
							this.m_NumThreads = int.Parse((string)property.Value);
							break;
					}
				}
			}

            this.m_SinkProvider = provider;
            
			// Init runs only when numthreads is positive. Otherwise no data store, sink or threads
			// exist, ChannelData returns null and StopListening does nothing.
			if (this.m_NumThreads > 0)
				this.Init();
		}

		/// <summary>
		/// The order matters. The data store must exist before the providers add their data to it,
		/// and the chain must exist before the sink that forwards to it. Listening starts last.
		/// </summary>
		private void Init()
		{
			IServerChannelSink chain;

			if(this.m_SinkProvider == null)
			{
				IDictionary wfProps = new Hashtable();
				wfProps["typeFilterLevel"] = "Full";
                this.m_SinkProvider = new BinaryServerFormatterSinkProvider(wfProps, null);
			}

			// Get current bound named pipes. We we only want to do this once when the 
			// channel is first created.
			this.m_DataStore = new ChannelDataStore(null);
			this.m_DataStore.ChannelUris = new string[1];
			this.m_DataStore.ChannelUris[0] = IpcChannelHelper.GetBaseUrl(this.m_ChannelName);

			// Set up data to pass through to the server and client stacks.
			this.PopulateChannelData(this.m_DataStore, this.m_SinkProvider);
			chain = ChannelServices.CreateServerChannelSinkChain(this.m_SinkProvider, this);

			// Start listening on the pipes.
			this.m_Sink = new IpcServerChannelSink(chain, m_ChannelName);
			this.StartListening(null);
		}

		// Parse the url to see whether it is for this channel.
		public string Parse(string url, out string objectURI)
		{
			return IpcChannelHelper.Parse(url, out objectURI);
		}

		public string ChannelName 
		{
			get
			{
				return m_ChannelName;
			}
		}

		public int ChannelPriority 
		{ 
			get
			{
				return m_ChannelPriority;
			}
		}

		// When this is called, we'll set it up so that we start to listen
		// on the named pipes.
		public void StartListening(object data)
		{
            ThreadStart listener = null;
			// Each pass starts one background thread on the shared m_Sink. With 3 threads, up to
			// three pipe instances with the same name wait for clients at once. m_ListeningThread
			// keeps only the last thread started. Background threads do not keep the process
			// alive.
			for(int i=0;i < m_NumThreads;i++)
			{
                listener = new ThreadStart(m_Sink.ListenAndProcessMessage);
                m_ListeningThread = new Thread(listener);
				m_ListeningThread.IsBackground = true;
                m_ListeningThread.Start();
			}
		}

		// This just signals the channel to stop listening for messages.	
		public void StopListening(object data)
		{
            // Setting the flag also runs the dummy-connection drain in the TimeToEnd setter, so
            // this call blocks until a connect attempt fails.
            if (m_Sink != null)
                m_Sink.TimeToEnd = true;
		}

		public string[] GetUrlsForUri(string objectURI)
		{
			string[] urls = new string[1];

			if(objectURI.StartsWith("/"))
				objectURI = objectURI.Substring(1);

			urls[0] = IpcChannelHelper.GetBaseUrl(this.m_ChannelName) + objectURI;

			return urls;
		}

	    public object ChannelData
		{
			get
			{
				return m_DataStore;
			}
		}

		// This function is called when server channel initialized. Just walk through all
		// providers and do late initialization if the provider requires it.
		// In this case [eg.] provider.GetChannelData(channelData populates the channel
		// data in case the specific provide requires it.
		private void PopulateChannelData(ChannelDataStore channelData, IServerChannelSinkProvider provider) 
		{
			while(provider != null) 
			{
				provider.GetChannelData(channelData);
				provider = provider.Next;
			}
		}

        public void Dispose()
        {
            StopListening(null);
        }
	}// class IpcServerChannel

    internal class IpcServerChannelSink : IServerChannelSink 
	{
		/// <summary>
		/// The name serves both as the name of the pipes the listeners create and as the target of
		/// the dummy client connections used at shutdown, which connect to the local machine ".".
		/// </summary>
		public IpcServerChannelSink(IServerChannelSink nextSink, string name)
		{
            this.name = name;
            this.timeToEnd = false;
			this.m_NextSink = nextSink;
            // Unnamed mutex that guards timeToEnd, which the listeners, the workers and the
            // stopping thread all read or set.
            this.lockTimeToEnd = new Mutex();
		}

		/// <summary>
		/// Not implemented - this will never be called since this is the lowest
		/// sink in the chain
		/// </summary>
        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Not implemented - this will never be called since this is the lowest
		/// sink in the chain
		/// </summary>
		public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream) 
		{
			
		}
	  
		/// <summary>
		/// Not implemented - this will never be called since this is the lowest
		/// sink in the chain
		/// </summary>
		public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers) 
		{
			return null;
		}
	 
		/// <summary>
		/// The next server sink in the chain (should be formatter)
		/// </summary>
		public IServerChannelSink NextChannelSink 
		{
			get { return m_NextSink; }
		}

		/// <summary>
		/// Properties for this sink.
		/// </summary>
		public IDictionary Properties 
		{
			get { return null; }
		}

        /// <summary>
        /// Reads and writes of the flag go through the mutex. Assigning false does nothing, so once
        /// the flag is set it cannot be cleared through this property.
        /// </summary>
        public bool TimeToEnd
        {
            get
            {
                lockTimeToEnd.WaitOne();
                bool currentValue = this.timeToEnd;
                lockTimeToEnd.ReleaseMutex();

                return currentValue;
            }
            set
            {
                if(value)
                {
                    lockTimeToEnd.WaitOne();
                    this.timeToEnd = value;
                    lockTimeToEnd.ReleaseMutex();
                    // Create dummy connections to pump a blocked listener
                    IInterProcessConnection conn = null;
                    bool check = false;
                    
                    // We stop the current pipe by connecting to it and sending an empty
                    // message.  This then cause the client sink to close the connection.
                    while (!check)
                    {
                        try
                        {
                            conn = new ClientPipeConnection(name, ".");
                            conn.Connect();
                            conn.Write("");
                        }
                        catch(Exception)
                        {
                            check = true;
                        }
                        finally
                        {
                            if (conn != null)
                                conn.Close();
                        }
                    }
                    if (conn != null)
                        conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Each pass builds a fresh pipe instance, waits for one client and passes the connection
        /// to a worker, so this thread can go straight back to waiting. The flag is checked only
        /// between passes.
        /// </summary>
        internal void ListenAndProcessMessage()
		{
			while(!this.TimeToEnd)
			{
				// Create the pipe that will listen on
				ServerPipeConnection pipeConnection = new ServerPipeConnection(name, OUTBUFFER, INBUFFER, MAXREADBYTES, SECURE);
                EventLog.LogDebugVerbose("IPC", "IpcServerChannel.ListenAndProcessMessage",
                    string.Format("Created pipe # {0} - {1}", pipeConnection.NativeHandle, name));

				try
				{
                    EventLog.LogDebugVerbose("IPC", "IpcServerChannelSink.ListenAndProcessMessage",
                        string.Format("Waiting for client request on pipe # {0}", pipeConnection.NativeHandle));
                    
                    IpcChannelHelper.Connect(pipeConnection);
				}
				catch (System.Exception e)
				{
					EventLog.AlternateLog("IpcServerChannel",
						"Connect failed with exception: " + e.ToString());
					// MAXREADBYTES also serves as the retry delay, so a failed connect waits 5000
					// ms before a new pipe is created.
					Thread.Sleep(MAXREADBYTES);
					continue;
				}

                // The connection to the client was made on a different thread, so
                // we must do the processing request on a separate thread.
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(this.ProcessClientRequest);
                bw.RunWorkerAsync(pipeConnection);
			}
		}

		/// <summary>
		/// Handles one connection on the worker thread. Each early-return path and the synchronous
		/// completion path close the pipe. args.Result is false for read failures and unusable
		/// requests, and true otherwise.
		/// </summary>
		private void ProcessClientRequest(object sender, DoWorkEventArgs args)
		{
            ServerPipeConnection pipeConnection = args.Argument as ServerPipeConnection;
            EventLog.LogDebugVerbose("IPC", "IpcServerChannelSink.ProcessClientRequest - Enter");

			if(pipeConnection == null)
			{
                args.Result = false;
                EventLog.LogDebugVerbose("IPC", "IpcServerChannelSink.ProcessClientRequest", "Invalid pipeConnection in args");
				return;
			}

            string requestString = "";

			try
			{
                EventLog.LogDebugVerbose("IPC", "IpcServerChannelSink.ProcessClientRequest",
                    string.Format("Reading request from # {0}", pipeConnection));

				requestString = IpcChannelHelper.ReadRequest(pipeConnection);
			}
			catch (System.Exception e)
			{
                EventLog.AlternateLog("IpcServerChannel", "exception during ReadRequest:" + e.ToString());
                EventLog.LogDebugVerbose("IPC", "IpcServerChannelSink.ProcessClientRequest - Read exception",
                    string.Format("Closing pipe # {0} - {1} because of exception {2}", 
                        pipeConnection.NativeHandle, name, e));

				pipeConnection.Close();

                args.Result = false;

				return;
			}
            
			// empty request.  happens when pipe is closed
            if (this.TimeToEnd && requestString.Trim() == string.Empty)
            {
                EventLog.LogDebugVerbose("IPC", "IpcServerChannelSink.ProcessClientRequest",
                    string.Format("Closing pipe # {0} - {1}", pipeConnection.NativeHandle, name));

				pipeConnection.Close();

                args.Result = true;

                return;
            }
            
			IpcFileData requestObj = null;

            // Only a non-empty request is decoded. Errors from CreateFromString, such as bad
            // Base64 or a refused type, propagate out of this method.
            if (requestString.Trim() != string.Empty)
                requestObj = IpcFileData.CreateFromString(requestString);

			if(requestObj == null)
			{
                EventLog.LogDebugVerbose("IPC", "IpcServerChannelSink.ProcessClientRequest - null request data",
                    string.Format("Closing pipe # {0} - {1}", pipeConnection.NativeHandle, name));

				pipeConnection.Close();
                args.Result = false;

				return;
			}

            EventLog.LogDebugVerbose("IPC", "IpcServerChannelSink.ProcessClientRequest - Request Received",
                string.Format("Request on pipe # {0} for uri {1}", pipeConnection.NativeHandle, requestObj.URI));

			ITransportHeaders requestHeaders = requestObj.header;

			// Additional properties which get passed through to the formatter sink.
			requestHeaders["__CustomErrorsEnabled"] = false;
			requestHeaders["__RequestUri"] = requestObj.URI;
			Stream requestStream = requestObj.stream;

			// Create the sink stack for the response and store the channel sink stream
			ServerChannelSinkStack sinkStack = new ServerChannelSinkStack();
			// This sink is pushed onto the stack so that a call completing asynchronously can be
			// routed back through it.
			sinkStack.Push(this, null);

			IMessage responseMsg;
            ITransportHeaders responseHeaders;
			Stream responseStream;

			// Process the message 
			ServerProcessing processing = m_NextSink.ProcessMessage(sinkStack, null, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);

			switch (processing)
			{
				case ServerProcessing.Complete:
					// Send back the response
					sinkStack.Pop(this);
                    // If the response headers carry no __RequestUri, the response URI is empty.
                    // IpcFileData keeps a non-ctipc value such as "/Obj.rem" unchanged.
                    object objectUri = responseHeaders["__RequestUri"];
                    string stringObjectUri = "";

                    if (objectUri != null)
                        stringObjectUri = objectUri.ToString();

					IpcFileData responseObj = new IpcFileData(stringObjectUri, responseHeaders, responseStream);
					// Replaces the new random Guid with the request's, which also rewrites the
					// cortexRequestGuid header. Request and response then share one Guid and one
					// log file.
					responseObj.Guid = requestObj.Guid;
					string responseString = responseObj.ToString();

					try
					{
						// A write failure is only logged: the pipe is still closed, and the worker
						// still reports success.
						IpcChannelHelper.WriteResponse(pipeConnection, responseString);
					} 
					catch (System.Exception e)
					{
						EventLog.AlternateLog("IpcServerChannel", "exception during WriteResponse:" + e.ToString());
					}

                    EventLog.LogDebugVerbose("IPC", "IpcServerChannelSink.ProcessClientRequest",
                        string.Format("Complete - closing pipe # {0} - {1}", pipeConnection.NativeHandle, name));

					pipeConnection.Close();
					break;
				
				case ServerProcessing.Async:
					// For async processing the stored stack is dispatched to the next sink, and
					// nothing is written to the pipe in this method.
					sinkStack.StoreAndDispatch(m_NextSink, null);
					break;
			}

            args.Result = true;
            EventLog.LogDebugVerbose("IPC", "IpcServerChannelSink.ProcessClientRequest - Exit (success)");

            return;
		}

        private IServerChannelSink m_NextSink;
        /// <summary>
        /// Buffer sizes passed to every ServerPipeConnection that the listeners create.
        /// </summary>
        private const uint OUTBUFFER = 512;
        private const uint INBUFFER = 512;
        /// <summary>
        /// Passed to ServerPipeConnection, and also used as the delay in milliseconds after a
        /// failed connect.
        /// </summary>
        private const int MAXREADBYTES = 5000;
        private const bool SECURE = false;
        private string name;
        private bool timeToEnd;
        private Mutex lockTimeToEnd;
	}// class IpcServerChannelSink

}
