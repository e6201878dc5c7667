/*
 * Hosts a worker object from WelmeVio.PrineRex.Services as a Windows service, and extends
 * ServiceBase so the service control manager also sends it the preshutdown notification. The
 * constructor sets a hidden flag in ServiceBase before ServiceBase.Run reports the accepted
 * controls. OnStart then creates the worker and stores a matching preshutdown timeout through
 * native service-manager calls. When the preshutdown code arrives, it is sent down ServiceBase's
 * own stop path. OnStop then either exits the process or kills the worker. All diagnostics go to
 * an event log, with a text file as the fallback.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using WelmeVio;
using WelmeVio.Logging;
using WelmeVio.ServiceProcess;

namespace PrineRexService
{
    public class PrineRexService : ServiceBase, IStoppableService
    {
        /// <summary>
        /// Holds the worker created in OnStart. It stays null until OnStart succeeds, which is why
        /// OnStop, KillTheServiceThread and Dispose test it.
        /// </summary>
        private WelmeVio.PrineRex.Services.PrineRexService serviceThread;

        /// <summary>
        /// Win32 accepted-controls flag. It is OR'd into ServiceBase's private flags so the manager
        /// will send the preshutdown control.
        /// </summary>
        private const int SERVICE_ACCEPT_PRESHUTDOWN = 0x100;
        private const int SERVICE_CONTROL_STOP = 0x00000001;
        /// <summary>
        /// Preshutdown control code. ServiceBase has no handler of its own for it, so it arrives
        /// through OnCustomCommand.
        /// </summary>
        private const int SERVICE_CONTROL_PRESHUTDOWN = 0x0000000f;

        private System.ComponentModel.IContainer components;

        public PrineRexService()
        {
            // Always attempt to switch to Services mode...
            AddPreshutdownControlCodeToAcceptedCommands();

            // Set in the constructor so the exception-catching base already sees the flag before
            // OnStart runs.
            ExceptionCatchingProgram.IsBAService = true;

            // The service manager starts services with the system folder as the working directory.
            // This line moves it to the assembly's folder so relative paths resolve next to the
            // binaries.
            System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(typeof(PrineRexService).Assembly.Location));

            // Must run before ServiceBase.Run starts the service, because CanHandlePowerEvent
            // cannot be changed once the service is running.
            InitializeComponent();
        }

        private void AddPreshutdownControlCodeToAcceptedCommands()
        {
            // Use reflection to look at the private field acceptedCommands on
            // System.ServiceProcess.ServiceBase and set the SERVICE_ACCEPT_PRESHUTDOWN bit.

            var field = typeof(ServiceBase).GetField("acceptedCommands",
                BindingFlags.Instance | BindingFlags.NonPublic);
            // A ServiceBase without the private field (Mono's) has no service control manager
            // preshutdown to accept, so the service runs without it.
            if (field == null)
            {
                return;
            }

            // Keeps the bits that are already set. For example, 0x1 (stop) becomes 0x101, so stop
            // is still accepted.
            var commitAcceptedCommands = (int) field.GetValue(this);

            // Set the bit.
            field.SetValue(this, commitAcceptedCommands | SERVICE_ACCEPT_PRESHUTDOWN);
        }

        // This is called when the OS is shutting down
        protected override void OnCustomCommand(int command)
        {
            // See http://support.microsoft.com/default.aspx?scid=kb;%5BLN%5D;832816 for more explanations

            if (command == SERVICE_CONTROL_PRESHUTDOWN)
            {
                WritePrivateLog("Got Preshutdown command.");

                // Invoke ServiceBase's private ServiceCommandCallback(Int32) method,
                // which sets the state to SERVICE_STOP_PENDING, and p/invokes the status.
                // This overcomes .NET's wanton stripping of SERVICE_ACCEPT_PRESHUTDOWN status.

                var method = typeof(ServiceBase).GetMethod("ServiceCommandCallback",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                // This throw sits outside the try below, so it leaves OnCustomCommand without
                // being logged here.
                if (method == null)
                    throw new InvalidOperationException
                        ("Private method ServiceCommandCallback not found on ServiceBase");
                try
                {
                    WritePrivateLog("Invoking Stop command.");
                    // Passing the stop code makes ServiceBase run its normal stop handling, which
                    // ends in OnStop. Any failure is logged and swallowed.
                    method.Invoke(this, new object[] {SERVICE_CONTROL_STOP});
                }
                catch (Exception ex)
                {
                    WritePrivateLog(ex.ToString());
                }
            }
            else
                base.OnCustomCommand(command);
        }

        /// <summary>
        /// Asks the service control manager for more time; a host with no such manager (Mono's
        /// mono-service) does not implement the request and waits anyway.
        /// </summary>
        private new void RequestAdditionalTime(int milliseconds)
        {
            try
            {
                // Because this method is declared new, the calls in OnStart and OnStop bind to
                // this wrapper and not straight to the base.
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
                WritePrivateLog("Starting the PrineRexService service.");

                // 600000 ms is ten minutes. It is requested before the worker is created, since
                // creating it may take that long.
                RequestAdditionalTime(600000);

                // The host passes itself, so the worker holds a reference back to this
                // ServiceBase.
                serviceThread = WelmeVio.PrineRex.Services.PrineRexService.CreateInstance(this);

                // Uses the same ten minutes, so a shutdown waits as long as OnStop asks for. A
                // failure here is only logged and does not stop the start.
                UpdatePreshutdownTimeout(serviceThread.ServiceName, 600000);

                WritePrivateLog("The PrineRexService service started.");
            }
            catch (Exception ex)
            {
                WritePrivateLog($"PrineRexService.OnStart - {ex}");
                // Rethrown so the service manager records the start as failed.
                throw;
            }
        }

        /// <summary>
        /// Each failure is logged and returns early, and exceptions are caught, so this method
        /// never stops OnStart.
        /// </summary>
        private void UpdatePreshutdownTimeout(string serviceName, int preshutdownTimeoutMs)
        {
            WritePrivateLog($"Setting preshutdown timeout {preshutdownTimeoutMs}ms to service {serviceName}");

            var manager = IntPtr.Zero;
            var service = IntPtr.Zero;

            try
            {
                manager = ServiceEx.OpenSCManager(null, null, SERVICE_ACCESS.SC_MANAGER_CONNECT);
                if (manager == IntPtr.Zero)
                {
                    WritePrivateLog("Unable to open Service Control Manager.");
                    return;
                }

                service = ServiceEx.OpenService(manager, serviceName, SERVICE_ACCESS.SERVICE_CHANGE_CONFIG);
                if (service == IntPtr.Zero)
                {
                    WritePrivateLog($"Unable to open the service {serviceName}.");
                    return;
                }

                var info = new ServiceEx.SERVICE_PRESHUTDOWN_INFO();
                info.dwPreshutdownTimeout = (uint) preshutdownTimeoutMs;

                var success =
                    ServiceEx.ChangeServiceConfig2(service, ServiceEx.ServiceConfig2InfoLevel.SERVICE_PRESHUTDOWN_INFO,
                        ref info);
                // ChangeServiceConfig2 returns zero on failure and nonzero on success.
                if (success == 0)
                {
                    WritePrivateLog("Unable to change the Service configuration.");
                    return;
                }

                WritePrivateLog($"Preshutdown timeout {preshutdownTimeoutMs}ms set to service {serviceName}");
            }
            catch (Exception ex)
            {
                WritePrivateLog($"Preshutdown timeout update failed: {ex}");
            }
            finally
            {
                // Only handles that were actually opened are closed: the service handle first,
                // then the manager handle.
                if (service != IntPtr.Zero)
                    ServiceEx.CloseServiceHandle(service);

                if (manager != IntPtr.Zero)
                    ServiceEx.CloseServiceHandle(manager);
            }
        }

        private static void WritePrivateLog(string text)
        {
            try
            {
                WelmeVio.Logging.EventLog.AlternateLog("PrineRexService", text);
            }
            catch (Exception ex)
            {
                // If the event log fails, only the exception text reaches the file, not the
                // original message.
                _WritePrivateLog(ex.ToString());
            }
        }

        private static void _WritePrivateLog(string text)
        {
            try
            {
                // Each line reads as "yyyy-MM-dd HH.mm.ss, PID: 4312, Worker, TID: 7, text". The
                // thread name and its comma are left out when the thread has no name.
                var processInfo = $"PID: {Process.GetCurrentProcess().Id}";
                var threadInfo = "";
                if (!string.IsNullOrEmpty(Thread.CurrentThread.Name))
                {
                    threadInfo = $"{Thread.CurrentThread.Name}, ";
                }

                threadInfo += $"TID: {Thread.CurrentThread.ManagedThreadId}";
                // AppendAllText does not create the Logs folder. If the folder is missing, the
                // write throws, the empty catch swallows it, and the message is lost.
                System.IO.File.AppendAllText(
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Logs\PrineRexService_Service.txt"),
                    $"{DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss")}, {processInfo}, {threadInfo}, {text}\r\n");
            }
            catch
            {
            }
        }

        private void KillTheServiceThread()
        {
            if (serviceThread != null)
            {
                WritePrivateLog("Killing the service thread.");

                serviceThread.Kill();

                WritePrivateLog("The service thread has been killed.");
            }
        }

        protected override void OnStop()
        {
            try
            {
                RequestAdditionalTime(600000);

                WritePrivateLog("The PrineRexService service is stopping.");

                // The worker flagged this shutdown itself, so the process exits with code 0 and
                // the worker is not killed.
                if (serviceThread?.InternalShutDown == true)
                {
                    WritePrivateLog("Internal shutdown - service will restart if its configured to do so");
                    Environment.Exit(0);
                    return;
                }

                KillTheServiceThread();

                WritePrivateLog("The PrineRexService service has been stopped.");
            }
            catch (Exception ex)
            {
                WritePrivateLog($"PrineRexService.OnStop - {ex}");
                // Rethrown after logging so ServiceBase sees the stop as failed.
                throw;
            }
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            switch (powerStatus)
            {
                // Only the three resume statuses trigger the check. Every other status goes
                // straight to the base.
                case PowerBroadcastStatus.ResumeSuspend:
                case PowerBroadcastStatus.ResumeAutomatic:
                case PowerBroadcastStatus.ResumeCritical:
                    LoggingHelper.LogDebug(this, $"{nameof(OnPowerEvent)}: PowerStatus={powerStatus}. Checking for missed jobs...", lineNumber: 226);
                    // This call is static and does not depend on serviceThread, so it also runs if
                    // OnStart never created the worker.
                    WelmeVio.PrineRex.Services.PrineRexService.CheckForMissedJobs();
                    break;
            }
            return base.OnPowerEvent(powerStatus);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // The worker is disposed only inside the components guard, before the container
                // itself.
                serviceThread?.Dispose();

                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            CanHandlePowerEvent = true;
        }

        /// <summary>
        /// An explicit interface implementation, so callers that hold an IStoppableService reach
        /// ServiceBase.Stop.
        /// </summary>
        void IStoppableService.Stop()
        {
            Stop();
        }
    }
}
