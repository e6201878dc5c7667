/*
 * Writes log entries to a FileLoggingService on a background thread. RequestWrite puts an entry on
 * a synchronized queue and signals an event. The thread started by the constructor wakes on that
 * signal, or every second, and drains the queue one line at a time. Pause only stops that thread
 * from draining, so entries pile up until Continue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WelmeVio.Collections;

namespace WelmeVio.Logging
{
    [Serializable]
    public class EventLoggerQueue
    {
        /// <summary>
        /// Starts unset, so the thread's first drain happens on the first RequestWrite or after its
        /// one-second timeout.
        /// </summary>
        private ManualResetEvent newCommandEvent = new ManualResetEvent(false);
        private SynchronizedQueue<StandardLogEntry> commandQueue;
        private bool pause;
        private readonly object processLock = new object();

        private FileLoggingService eventLogger;
        public FileLoggingService EventLogger
        {
            get { return eventLogger; }
        }

        public EventLoggerQueue(FileLoggingService eventLogger)
        {
            Queue<StandardLogEntry> wipQueue = new Queue<StandardLogEntry>();
            commandQueue = new SynchronizedQueue<StandardLogEntry>(wipQueue);
            this.eventLogger = eventLogger;

            StartProcessingThread();
        }

        private void StartProcessingThread()
        {
            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(Process);
            System.Threading.Thread t = new System.Threading.Thread(ts);
            // Background, so the endless loop in Process does not keep the process alive when the
            // application exits.
            t.IsBackground = true;
            t.Name = "PrineRex Event Logging Thread";
            t.Start();
        }

        public void Pause()
        {
            this.pause = true;
        }

        public void Continue()
        {
            this.pause = false;
        }

        private void Process()
        {
            while (true)
            {
                // While paused the thread polls every 100 ms instead of waiting on the event, and
                // queued entries stay queued.
                if (this.pause)
                {
                    Thread.Sleep(100);
                    continue;
                }

                try
                {
                    // The one-second timeout drains the queue at least once a second even if a
                    // signal is missed. An entry queued between the wait and Reset is still
                    // written, because the drain loops on Count rather than on the signal.
                    newCommandEvent.WaitOne(1000, false);
                    newCommandEvent.Reset();
                    ProcessCommandQueue();
                }
                catch
                {
                }
            }
        }

        public void RequestWrite(StandardLogEntry entry)
        {
            commandQueue.Enqueue(entry);
            newCommandEvent.Set();
        }

        public void ProcessCommandQueue()
        {
            // One drain at a time, so a caller that drains to read the file waits for the lines the
            // processing thread has already taken.
            lock (this.processLock)
            {
            // Rotation is checked once per drain, before any of its lines are written.
            this.eventLogger.CheckRotate();

            while (commandQueue.Count > 0)
            {
                try
                {
                    // A failure on one entry is swallowed so the rest of the queue still drains;
                    // that entry has already been dequeued and is not retried.
                    this.eventLogger.WriteLine(commandQueue.Dequeue().GetLineSummary());
                }
                catch
                {
                }
            }
            }
        }
    }
}
