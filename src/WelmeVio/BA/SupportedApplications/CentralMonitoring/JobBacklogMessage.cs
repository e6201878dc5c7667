using System;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring
{
    /// <summary>
    /// A message kept in the backlog, sent again as it was written (the saved text begins with
    /// its account portion).
    /// </summary>
    [Serializable]
    public class JobBacklogMessage : BaseMessage
    {
        private readonly string messageData;

        public JobBacklogMessage(string messageData, bool isDiscardable)
        {
            this.messageData = messageData;
            _isDiscardable = isDiscardable;
        }

        protected override void WriteMessageToStream(string accountID, string authKey, string organizationName)
        {
            _writer.Write(messageData);
        }
    }
}
