using System;
using System.Net;
using System.Text;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using WelmeVio.Properties;
using WelmeVio.Logging;

namespace WelmeVio.OAuth2
{
   public class AuthHttpServer
   {
       /// <summary>
       /// This timeout covers each request separately, not the whole sign-in.
       /// </summary>
       private const int timeoutInSeconds = 300;
       private HttpListener listener;
       public int ListeningPort { get; private set; }
       private string uriPrefixToListen = "http://localhost:{0}/";
       /// <summary>
       /// Tried in order. The first port that is not in use and starts without error is chosen.
       /// </summary>
       private int[] portPool = new int[] { 36356, 36357, 36358, 46356, 46357, 46358, 56356, 56357, 56358 };
       private static string authSuccessTemplate = Resources.auth_success_template;
       private static string authErrorTemplate = Resources.auth_error_template;

       public AuthHttpServer()
       {
           ListeningPort = 0;
       }

       /// <summary>
       /// Listens on the local port opened by Run for an http incoming request.
       /// Returns true if the request should be ignored and the next one awaited.
       /// Returns false once an authentication response (code or error) or a shutdown request has been handled.
       /// CAREFUL: This method returns quickly. You MUST wait for it to finish before continuing.
       /// </summary>
       public bool HandleIncomingRequest(out string code, out string state)
       {
         code =  "";
         state = "";
         // The callback does nothing; completion is read from the wait handle.
         IAsyncResult result = listener.BeginGetContext(r => {return;}, listener);
         bool timedOut = result.AsyncWaitHandle.WaitOne(timeoutInSeconds * 1000, true);
         // Throws AuthTimeoutException after 300 seconds with no request. WaitOne returns false on
         // timeout.
         if (!timedOut) throw new AuthTimeoutException();
         HttpListenerContext ctx = listener.EndGetContext(result);
         HttpListenerRequest request = ctx.Request;

         HttpListenerResponse response = ctx.Response;

         // Don't know why, but it'll crash sometimes without this.
         if (request.Url.AbsolutePath == "/favicon.ico") {
            response.StatusCode = 404;
            response.Close();
            return true;
         } else if (request.Url.AbsolutePath == "/shutdown") {
           LoggingHelper.LogDebug(this, string.Format("[{0}] The shutdown request has been received.", Thread.CurrentThread.ManagedThreadId));
           response.Close();
           // Both exits pause 500 ms after closing, which gives the response time to reach the
           // browser before the listener is closed.
           Thread.Sleep(500);
           return false;
         }

         // Any error parameter counts as a failure. Code and state then stay empty, so
         // GetAuthenticationCode throws.
         string error = request.QueryString.Get("error");
         string responseString;
         if (string.IsNullOrEmpty(error))
         {
            responseString = authSuccessTemplate;
            // These can be null if the redirect leaves out the parameters.
            code  = request.QueryString.Get("code");
            state =  request.QueryString.Get("state");
         }
         else
         {
             // there was an auth error
             responseString = authErrorTemplate;
             LoggingHelper.LogError(this, string.Format("Got OAuth2 error: {0}", error), null);
         }

         byte[] buffer = Encoding.UTF8.GetBytes(responseString);
         response.ContentType = "text/html";
         response.ContentEncoding = System.Text.Encoding.UTF8;
         response.ContentLength64 = buffer.Length;
         response.OutputStream.Write(buffer, 0, buffer.Length);
         response.Close();
         Thread.Sleep(500);
         return false;
       }

       /// <summary>
       /// Its job is to create a new HttpListener server on the first free port of the pool.
       /// </summary>
       /// Run();
       /// string code, state;
       /// HandleIncomingRequest(out code, out state);
       /// (Will loop until receiving first request)
      public void Run()
      {
        // Stays 0, and listener can remain unset, if no port in the pool could be opened.
        ListeningPort = 0;

        IPEndPoint[] ipEndPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();

        foreach (var port in portPool){
          // Ports that already have an active TCP listener are skipped before trying to start.
          if (!ipEndPoints.Any(tcp => tcp.Port == port))
          {
            listener = new HttpListener();
            string uriPrefix = string.Format(uriPrefixToListen, port);
            listener.Prefixes.Add(uriPrefix);
            try
            {
              listener.Start();
              ListeningPort = port;
            }
            catch(Exception e)
            {
              // A port that cannot start, for example because of a race or access rights, is
              // closed and the next port is tried.
              LoggingHelper.LogError(this, e.ToString(), null);
              listener.Close();
              continue;
            }
            // Port opened successfully
            break;
          }
        }
      }

      /// <summary>
      /// Wait to receive the authenticated code
      /// </summary>
      public void GetAuthenticationCode(out string code, out string state)
      {
          try
          {
            //Loop untill getting a valid code/state or a server side error
            //1. There are 'random' first event on IOS. we need to ignore those.
            while(HandleIncomingRequest(out code, out state)){}
            // A shutdown request or an error reply leaves code empty and ends up here as an
            // AuthenticationException.
            if(string.IsNullOrEmpty(code)) throw new AuthenticationException();

          } finally {
            //don't accept any more connection after this point
            listener.Close();
          }
      }
   }
}
