/*
 * Hosts the multisite manager worker inside a Windows service. OnStart asks for more start time
 * and gets the process-wide worker from MultisiteManagerSettingsWorkerThread.CreateInstance, which
 * starts it on first use. OnStop kills that worker, and Dispose releases it. The worker keeps this
 * service as an IStoppableService, so when its own run ends it can stop the service through the
 * explicit Stop.
 */
using WelmeVio;
using WelmeVio.Logging;
using System;
using System.IO;
using System.ServiceProcess;

namespace PrineRexMultisiteManagerService
{
    public class MultisiteManagerService : ServiceBase, IStoppableService
    {
        public static readonly string VERSION_NUMBER = "11.0.0";
        public static readonly string MultisiteManagerServiceName = "zPrineRexMultisiteManagerService";
        public static readonly string MultisiteManagerDisplayName = "PrineRex Multisite Manager Service";

        /// <summary>
        /// Explicit so only callers holding the IStoppableService, such as the worker's OnEnd,
        /// reach it; ServiceBase.Stop then runs OnStop.
        /// </summary>
        void IStoppableService.Stop()
        {
            base.Stop();
        }

        private MultisiteManagerSettingsWorkerThread serviceThread;

        public MultisiteManagerService()
        {
            ExceptionCatchingProgram.IsBAService = true;
            ServiceName = MultisiteManagerServiceName;
        }

        /// <summary>
        /// Asks the service control manager for more time; a host with no such manager (Mono's
        /// mono-service) does not implement the request and waits anyway.
        /// </summary>
        private new void RequestAdditionalTime(int milliseconds)
        {
            try
            {
                base.RequestAdditionalTime(milliseconds);
            }
            catch (NotImplementedException)
            {
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // 90000 ms is 90 seconds; the catch below swallows NotImplementedException from
                // hosts without a service control manager.
                RequestAdditionalTime(90000);
                serviceThread = MultisiteManagerSettingsWorkerThread.CreateInstance(this);
                WelmeVio.Logging.EventLog.AlternateLog("MultisiteManagerService", "Service started");
            } 
            catch(Exception except) // we haven't even got a log file name
            {
                // Writes beside the executable in Logs\PrineRexService_Service.txt, overwriting
                // the file on each failure.
                using (StreamWriter outfile = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Logs\" + "PrineRexService_Service" + ".txt")))
                {
                    outfile.WriteLine(except.ToString());
                }
                // Rethrowing makes the start fail, so the service does not keep running without a
                // worker.
                throw;
            }
        }

        protected override void OnStop()
        {
            // Null when OnStart threw before CreateInstance returned.
            if (serviceThread != null)
            {
                serviceThread.Kill();
            }

            base.OnStop();
            WelmeVio.Logging.EventLog.AlternateLog("MultisiteManagerService", "Service stopped");
        }

        protected override void Dispose(bool disposing)
        {
            // Only the explicit dispose path releases the worker; finalization skips it.
            if (disposing)
            {
                if (serviceThread != null)
                {
                    serviceThread.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
