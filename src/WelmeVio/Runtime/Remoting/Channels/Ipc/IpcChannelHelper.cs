using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;
using AppModule.InterProcessComm;
using AppModule.NamedPipes;
using WelmeVio.Collections;
using WelmeVio.Config;
using WelmeVio.Logging;
using IDesign.Threading;

namespace WelmeVio.Runtime.Remoting.Channels.Ipc
{
	[Serializable]
	public class IpcChannelHelper
	{
        /// <summary>
        /// A relative directory, so log files land under the process's current working directory.
        /// Log does not create this directory.
        /// </summary>
        private static string IPC_LOG_SUBDIR = "ipc_logs";

        private static Cache guidToTick = new Cache(1000);

		private IpcChannelHelper()
		{
		}

		public static string Protocol
		{
			get
			{
				return "ctipc://";
			}
		}

		public static string PipeName
		{
			get
			{
				return "ctipc";
			}
		}

		public static string GetBaseUrl(string channelName)
		{
			return Protocol + channelName + "/";
		}

		public static string Parse(string url, out string objectUri)
		{
            string channelUrl = null;

			if (!url.StartsWith(Protocol))
			{
				objectUri = null;

                return null;
			}

			Uri uri = null;

			try
			{
				uri = new Uri(url);
			}
			catch
			{
				objectUri = null;

                return null;
			}

			channelUrl = Protocol + uri.Host;

			if(!(uri.IsDefaultPort))
				channelUrl = channelUrl + ":" + uri.Port.ToString();

			objectUri = uri.AbsolutePath;

            // A path made only of slashes, such as "/", counts as no object, which separates a
            // bare channel URL from an object URL.
            if(objectUri.Replace("/",string.Empty) == string.Empty)
                objectUri = null;
            
            return channelUrl;
		}

        /// <summary>
        /// The maximum number of characters per pipe write, for both requests and responses. A
        /// 12000-character message goes out as 5000, 5000 and 2000, then the empty terminator.
        /// </summary>
        public static int PipeBufferSize = 5000;
        
        /// <summary>
		/// Allows a remote method invocation to succeed
		/// even if the initial connection attempt to the
		/// pipe fails.
		/// </summary>
		internal static IInterProcessConnection Connect(string pipe, string server)
		{
            EventLog.LogDebugVerbose("IPC", "IpcChannelHelper.Connect - Enter",
                string.Format("Connecting {0} on {1}", pipe, server));

            // Five attempts with a 200 ms pause after each failure, including the last one. A pipe
            // that never answers therefore costs about one second before the exception is thrown.
            int tries = 5;
			Exception ex = null;
			IInterProcessConnection pipeConnection = null;

			while (tries > 0)
			{
				try
				{
					pipeConnection = new ClientPipeConnection(pipe, server);
					pipeConnection.Connect();

                    EventLog.LogDebugVerbose("IPC", "IpcChannelHelper.Connect - Exit (success)");
                    return pipeConnection;
				}
				catch (Exception e)
				{
					// Only the last failure is kept, and it becomes the inner exception of the
					// thrown IpcRemotingException.
					ex = e;
					tries--;
					Thread.Sleep(200);
				}
			}

            EventLog.LogDebugVerbose("IPC", "IpcChannelHelper.Connect",
                string.Format("Failed to connect {0} on {1}, throwing IpcRemotingException - {2}",
                    pipe, server, ex));

            throw new IpcRemotingException("Error connecting to pipe '" + pipe + "' on server + '" + server + "'", ex);
		}

		/// <summary>
		/// Server-side overload with no retry loop, so a connect failure reaches the listener loop
		/// directly.
		/// </summary>
		internal static void Connect(ServerPipeConnection pipeConnection)
		{
			pipeConnection.Connect();
		}

		/// <summary>
		/// Appends reads until the connection returns an empty string, which is the terminator that
		/// Write sends.
		/// </summary>
		private static string Read(IInterProcessConnection clientConnection, int maxBytes)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			
			while(true)
			{
				string tempString = clientConnection.Read();
				if(tempString == string.Empty)
					break;
				builder.Append(tempString);
			}
			return builder.ToString();
		}

		private static void Write(IInterProcessConnection pipeConnection, string data, int maxBytes)
		{
			int bytesToWrite;
            int dataPos = 0;
            int dataLen = data.Length;

            do
            {
                if (dataLen <= maxBytes)
                    bytesToWrite = dataLen;
                else
                    bytesToWrite = maxBytes;

                // Lengths here count string characters, not bytes, because Substring works in
                // characters.
                pipeConnection.Write(data.Substring(dataPos, bytesToWrite));
                dataPos += bytesToWrite;
                dataLen -= bytesToWrite;
            } while (dataLen != 0);

            // Write final null character to indicate send finished
			pipeConnection.Write(string.Empty);
		}

		/// <summary>
		/// Client side of a call: reads the server's whole response string and wraps any read
		/// failure in IpcRemotingException.
		/// </summary>
		internal static string ReadResponse(IInterProcessConnection clientConnection)
		{
			string response = null;

			try
			{
				response = IpcChannelHelper.Read(clientConnection, PipeBufferSize);
			}
			catch(Exception e)
			{
				throw new IpcRemotingException("Error reading response from server", e);
			}

			return response;
		}

		internal static void WriteRequest(IInterProcessConnection clientConnection, string request)
		{
			try
			{
				IpcChannelHelper.Write(clientConnection, request, PipeBufferSize);
			}
			catch(Exception e)
			{
				throw new IpcRemotingException("Error writing request to server", e);
			}
		}

		/// <summary>
		/// All Log* methods write to one file per Guid. The server copies the request Guid onto its
		/// response, so one file can hold a call's entries from both processes.
		/// </summary>
		public static void LogOutgoingRequest(IpcFileData request)
		{
			Log(true, request.Guid, "OutgoingRequest", request);
		}

		public static void LogIncomingResponse(IpcFileData response)
		{
			Log(true, response.Guid, "IncomingResponse", response);
		}

		internal static void WriteResponse(IInterProcessConnection pipeConnection, string response)
		{
			try
			{
                IpcChannelHelper.Write(pipeConnection, response, PipeBufferSize);
			}
			catch(Exception e)
			{
				throw new IpcRemotingException("Error writing response to client", e);
			}
		}


		internal static string ReadRequest(IInterProcessConnection pipeConnection)
		{
			string request = null;

			try
			{
				request = IpcChannelHelper.Read(pipeConnection, PipeBufferSize);
			}
			catch(Exception e)
			{
				throw new IpcRemotingException("Error reading request from client", e);
			}

			return request;
		}

		public static void LogIncomingRequest(IpcFileData request)
		{
			Log(false, request.Guid, "IncomingRequest", request);
		}

		public static void LogOutgoingResponse(IpcFileData response)
		{
			Log(false, response.Guid, "OutgoingResponse", response);
		}

		/// <summary>
		/// Appends one entry to ipc_logs\&lt;guid&gt;.log: the direction label, the URI, each
		/// header as key=value, a blank line, one line per frame of the current stack, and two
		/// blank lines. Any exception, such as a missing directory, is swallowed, so logging cannot
		/// break a call.
		/// </summary>
		private static void Log(bool requester, Guid requestGuid, string direction, IpcFileData data)
		{
			string path = string.Format("{0}\\{1}.log",IPC_LOG_SUBDIR, requestGuid);

			try
			{
				using(StreamWriter writer = new StreamWriter(path,true))
				{
					writer.WriteLine(direction);
					writer.WriteLine(data.URI);

					foreach(DictionaryEntry entry in data.header)
					{
						writer.WriteLine(entry.Key.ToString() + "=" + entry.Value.ToString());
					}

					writer.WriteLine();

					// The true argument captures file and line information for each frame.
					System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
					for(int i=0; i<st.FrameCount; i++)
					{
						string sourceFile;
						writer.WriteLine(EventLog.GetCallerMethodLogString(i, false, out sourceFile));
					}
					writer.WriteLine();
					writer.WriteLine();
				}

			}
			catch(Exception)
			{

			}

		}

		/// <summary>
		/// Runs once, before the class is first used. A positive PipeReadTimeoutMs registry value
		/// overrides NamedPipeWrapper.ReadTimeoutMs. A missing or zero value (the default is 0)
		/// leaves it unchanged.
		/// </summary>
		static IpcChannelHelper()
		{
            int pipeReadTimeoutMs = 
                ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("", "PipeReadTimeoutMs", 0);
			
            if (pipeReadTimeoutMs > 0)
            {
                NamedPipeWrapper.ReadTimeoutMs = pipeReadTimeoutMs;
            }
		}
	}
}
