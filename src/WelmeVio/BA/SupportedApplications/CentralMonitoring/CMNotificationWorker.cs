using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using WelmeVio.Logging;
using WelmeVio.Web;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring
{
    /// <summary>
    /// Sends the central monitoring messages in order on one background thread: each is posted
    /// (form-encoded) to the subscription's address and retried after its short interval, growing
    /// up to its longest, until it succeeds or its attempts run out; a message that may not be
    /// dropped then goes to the backlog file.
    /// </summary>
    public class CMNotificationWorker
    {
        public static CMNotificationWorker Instance { get; } = new CMNotificationWorker();

        private readonly Queue<BaseMessage> queue = new Queue<BaseMessage>();
        private Thread thread;

        private CMNotificationWorker()
        {
        }

        public int QueueLength
        {
            get { lock (queue) return queue.Count; }
        }

        public void Enqueue(BaseMessage message)
        {
            lock (queue)
            {
                queue.Enqueue(message);
                if (thread == null)
                {
                    thread = new Thread(Run) { IsBackground = true, Name = "CMNotificationWorker" };
                    thread.Start();
                }
            }
        }

        /// <summary>
        /// The account details changed: the installation registers again under them.
        /// </summary>
        public void UpdateCMCAccountDetails()
        {
            if (new CMServices().IsActive)
                Enqueue(new RegisterInstallation());
        }

        private void Run()
        {
            while (true)
            {
                BaseMessage message;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        thread = null;
                        return;
                    }
                    message = queue.Peek();
                }
                try
                {
                    Deliver(message);
                }
                catch (Exception e)
                {
                    EventLog.LogError(ErrorLevel.Error, CMLogCategory.LogCategory, "", string.Format(CMLogCategory.TitleException, message.RequestType), e);
                }
                finally
                {
                    (message as IDisposable)?.Dispose();
                }
                lock (queue)
                    queue.Dequeue();
            }
        }

        private void Deliver(BaseMessage message)
        {
            int delaySeconds = message.RetryShortInterval;
            for (int attempt = 1; attempt <= message.RetryMaxAttempts; attempt++)
            {
                Response response = Send(message, new CMServices());
                if (response.Result == ResultEnum.Okay)
                {
                    EventLog.LogEvent(EventLevel.Info, CMLogCategory.LogCategory, message.TitleSuccess, string.Format(message.MessageSuccess, response.Result, response.Message));
                    return;
                }
                if (response.Result == ResultEnum.Abort || response.Result == ResultEnum.AbortPermanently || response.Result == ResultEnum.NoAuthority)
                    break;
                if (attempt < message.RetryMaxAttempts)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(delaySeconds));
                    delaySeconds = Math.Min(delaySeconds * 2, message.RequestRetryMaxInterval);
                }
            }
            EventLog.LogError(ErrorLevel.Warning, CMLogCategory.LogCategory, "", message.TitleError);
            if (!message.IsDiscardable)
                new CMBacklogItem(message).SaveSettings();
        }

        private static Response Send(BaseMessage message, CMServices services)
        {
            if (string.IsNullOrEmpty(services.ServiceUrl))
                return new Response(new InvalidOperationException("No central monitoring address is set"));
            try
            {
                byte[] body;
                using (MemoryStream stream = new MemoryStream())
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        message.WriteToStream(writer, services.AccountID, services.AuthorizationKey, services.OrganizationName);
                        writer.Flush();
                        body = stream.ToArray();
                    }
                }
                WebRequest request = WebRequestFactory.Create(services.ServiceUrl, true);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = body.Length;
                using (Stream requestStream = request.GetRequestStream())
                    requestStream.Write(body, 0, body.Length);
                using (WebResponse webResponse = request.GetResponse())
                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                    return new Response(reader);
            }
            catch (Exception e)
            {
                return new Response(e);
            }
        }
    }
}
