using System.Threading;

namespace WelmeVio.Zip.Pipe
{
    /// <summary>
    /// The pair of events a blocking pipe's writer and reader take turns on: the writer sets
    /// SentEvent when the buffer holds data, the reader sets AcknowledgeEvent once it took it.
    /// </summary>
    public class HandShakeEvents
    {
        private readonly AutoResetEvent sentEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent acknowledgeEvent = new AutoResetEvent(false);

        public AutoResetEvent SentEvent
        {
            get { return sentEvent; }
        }

        public AutoResetEvent AcknowledgeEvent
        {
            get { return acknowledgeEvent; }
        }
    }
}
