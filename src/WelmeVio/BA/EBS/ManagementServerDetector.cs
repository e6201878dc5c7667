/*
 * Lets a machine find an EBS management server through a plain-text handshake on TCP port 8108.
 * Listener runs an accept loop on a BackgroundWorker. It reads each accepted connection once and
 * replies "yes\n" only to an exact "areyouthere\n". It caches the remote end point of any other
 * request and ignores that end point from then on. Client tries localhost first and then the user
 * domain's PDC: it connects with a one-second wait, sends the request and compares the reply.
 * Errors on both sides are logged and treated as "no server" rather than thrown.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Net.Sockets;
using WelmeVio.Collections;
using System.Net;

namespace WelmeVio.BA.EBS
{
    [Serializable]
    public static class ManagementServerDetector
    {
        /// <summary>
        /// Must arrive whole in a single read, newline included; any other text counts as a bad
        /// request.
        /// </summary>
        const string DETECTION_STRING = "areyouthere\n";
        const int EBS_MGMT_SERVER_DETECTION_PORT = 8108;
        const string YES_STRING = "yes\n";
        [Serializable]
        public class Listener
        {
            private BackgroundWorker listenerWorker;
            private Cache badEndPoints;
            public Listener()
            {
            }
            /// <summary>
            /// To restart, the old worker is asked to cancel and given 500 ms. CancelAsync only
            /// sets a flag, which the old loop checks at least every 100 ms; the loop then stops
            /// its listener and frees the port.
            /// </summary>
            public void StartListening()
            {
                if (listenerWorker != null)
                {
                    listenerWorker.CancelAsync();
                    System.Threading.Thread.Sleep(500);
                    listenerWorker = null;
                }
                listenerWorker = new BackgroundWorker();
                listenerWorker.WorkerSupportsCancellation = true;
                listenerWorker.DoWork += new DoWorkEventHandler(RunListener);
                listenerWorker.RunWorkerAsync();
            }
            /// <summary>
            /// Subscribes to completion before cancelling so the signal can't be missed. It then
            /// waits at most one second and returns even if the worker is still running.
            /// </summary>
            public void StopListening()
            {
                if (listenerWorker == null)
                {
                    return;
                }
                System.Threading.ManualResetEvent handle = new System.Threading.ManualResetEvent(false);
                listenerWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                    (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        handle.Set();
                    }
                );
                listenerWorker.CancelAsync();
                listenerWorker = null;
                handle.WaitOne(1000, false);
            }

            /// <summary>
            /// Binds on all interfaces; Start throws if port 8108 is already taken.
            /// </summary>
            private TcpListener StartNewListener()
            {
                TcpListener listener = new TcpListener(IPAddress.Any, EBS_MGMT_SERVER_DETECTION_PORT);
                listener.Start();
                return listener;
            }
            private static void StopListener(TcpListener listener)
            {
                if (listener != null)
                {
                    try
                    {
                        listener.Stop();
                    }
                    catch
                    {
                    }
                }
            }
            /// <summary>
            /// Keeps at most one accept pending. While an accept is pending, the loop polls its
            /// handle every 100 ms so a cancellation is noticed quickly. Once the accept completes,
            /// iar is cleared and the next pass starts a new accept. The accepted client is handled
            /// in the callback, not here. Without a BackgroundWorker sender, the loop runs until a
            /// failed restart breaks it.
            /// </summary>
            protected virtual void RunListener(object sender, DoWorkEventArgs args)
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                TcpListener listener = StartNewListener();
                IAsyncResult iar = null;
                while (worker == null || !worker.CancellationPending)
                {
                    try
                    {
                        if (iar == null)
                        {
                            iar = listener.BeginAcceptTcpClient(new AsyncCallback(ProcessAsyncAcceptTcpClient), listener);
                        }
                        else
                        {
                            if (iar.AsyncWaitHandle.WaitOne(100, false))
                            {
                                iar = null;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // After an error the loop logs it, pauses 200 ms and recreates the
                        // listener. If that also fails, the loop exits and listening ends for
                        // good.
                        WelmeVio.Logging.EventLog.AlternateLog("EBSDETECTLISTENER_RunListener", exc.ToString());
                        //something went wrong, restart:
                        System.Threading.Thread.Sleep(200);
                        try
                        {
                            StopListener(listener);
                            listener = StartNewListener();
                        }
                        catch (Exception exc2)
                        {
                            //something Major wen wrong, abort:
                            WelmeVio.Logging.EventLog.AlternateLog("EBSDETECTLISTENER_restart", "Aborting... " + exc2.ToString());
                            listener = null;
                            break;
                        }
                    }
                }
                // StopListener accepts null, which covers the failed-restart path.
                StopListener(listener);
            }

            /// <summary>
            /// The cache is created on the first bad request, with a 60-minute TimeSpan. The key is
            /// the whole remote end point, address and port.
            /// </summary>
            private void AddBadEndPoint(EndPoint endPoint)
            {
                if (badEndPoints == null)
                {
                    badEndPoints = new Cache(50, 100, TimeSpan.FromMinutes(60.00));
                }
                badEndPoints.Add(endPoint, endPoint);
            }

            /// <summary>
            /// Runs on a callback thread. Errors from stopping the listener while an accept is
            /// pending are swallowed here; ProcessClient handles errors from the conversation
            /// itself.
            /// </summary>
            private void ProcessAsyncAcceptTcpClient(IAsyncResult result)
            {
                TcpListener listener = result.AsyncState as TcpListener;
                try
                {
                    TcpClient client = listener.EndAcceptTcpClient(result);
                    ProcessClient(client);
                }
                catch (SocketException)
                {
                    //often listening for connection when we are shutting down, just ignore:
                }
                catch (ObjectDisposedException)
                {
                    //listener was stopped while the accept was pending, just ignore:
                }
            }
            /// <summary>
            /// Does one read of up to 100 bytes. A request that arrives in pieces won't match and
            /// is treated as bad. The finally block closes the client on every path, including
            /// early returns.
            /// </summary>
            protected virtual void ProcessClient(TcpClient client)
            {
                try
                {
                    if (badEndPoints != null && badEndPoints.Contains(client.Client.RemoteEndPoint))
                    {
                        return;
                    }

                    NetworkStream stream = client.GetStream();
                    byte[] buffer = new byte[100];
                    int bytesRead = stream.Read(buffer, 0, 100);
                    if (bytesRead <= 0)
                    {
                        return;
                    }
                    string request = Encoding.ASCII.GetString(buffer, 0, bytesRead);
                    if (request != DETECTION_STRING)
                    {
                        AddBadEndPoint(client.Client.RemoteEndPoint);
                        return;
                    }
                    byte[] msg = Encoding.ASCII.GetBytes(YES_STRING);
                    stream.Write(msg, 0, msg.Length);
                }
                catch (Exception exc)
                {
                    WelmeVio.Logging.EventLog.AlternateLog("EBSDETECTLISTENER_ProcessClient", exc.ToString());
                }
                finally
                {
                    if (client != null)
                    {
                        try
                        {
                            client.Close();
                        }
                        catch { }
                    }
                }
            }
        }

        [Serializable]
        public class Client
        {
            public bool IsServerAvailable()
            {
                return GetManagementServerName() != null;
            }
            /// <summary>
            /// Tries localhost first. If the user domain name equals the machine name
            /// (case-insensitive), there is no domain to search and the result is null. Otherwise
            /// it asks the domain's PDC, and a failed PDC lookup also gives null.
            /// </summary>
            public string GetManagementServerName()
            {
                string managementServer = "localhost";
                if (IsServerAvailable(managementServer))
                {
                    return managementServer;
                }
                if (Environment.UserDomainName.ToLower() == Environment.MachineName.ToLower())
                {
                    return null;
                }
                try
                {
                    managementServer = WelmeVio.SupportedApplications.Winnt.GetPDC(Environment.UserDomainName);
                }
                catch
                {
                    return null;
                }
                if (IsServerAvailable(managementServer))
                {
                    return managementServer;
                }
                return null;
            }
            public bool IsServerAvailable(string managementServer)
            {
                return IsServerAvailable(managementServer, DETECTION_STRING);
            }
            /// <summary>
            /// Succeeds only when the whole reply, read in one pass, is exactly "yes\n"; any
            /// exception is logged and gives false.
            /// </summary>
            public bool IsServerAvailable(string managementServer, string requestString)
            {
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        IAsyncResult iar = client.BeginConnect(managementServer, EBS_MGMT_SERVER_DETECTION_PORT, new AsyncCallback(EndConnect), client);
                        // Waits at most one second for the connect. If the client is not connected
                        // by then, the result is false, even if the connect would finish later.
                        iar.AsyncWaitHandle.WaitOne(1000, false);
                        if (!client.Connected)
                        {
                            return false;
                        }

                        NetworkStream stream = client.GetStream();
                        byte[] msg = Encoding.ASCII.GetBytes(requestString);
                        stream.Write(msg, 0, msg.Length);

                        byte[] buffer = new byte[100];
                        // No read timeout is set, so this blocks until the server replies or
                        // closes the connection.
                        int bytesRead = stream.Read(buffer, 0, 100);
                        if (bytesRead <= 0)
                        {
                            return false;
                        }

                        string response = Encoding.ASCII.GetString(buffer, 0, bytesRead);
                        return response == YES_STRING;
                    }
                }
                catch (Exception exc)
                {
                    WelmeVio.Logging.EventLog.AlternateLog("EBSDETECTCLIENT_IsServerAvailable", exc.ToString());
                    return false;
                }
            }

            /// <summary>
            /// Completes the async connect. Failures such as a refused connection are only logged;
            /// IsServerAvailable sees them as Connected being false.
            /// </summary>
            private void EndConnect(IAsyncResult result)
            {
                TcpClient client = result.AsyncState as TcpClient;
                try
                {
                    client.EndConnect(result);
                }
                catch (Exception exc)
                {
                    WelmeVio.Logging.EventLog.AlternateLog("EBSDETECTCLIENT_EndConnect", exc.ToString());
                }
            }
        }
    }
}
