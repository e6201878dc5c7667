namespace WelmeVio.PrineRex
{
    using System;

    using WelmeVio.BA.WebServices.Incidents;
    using WelmeVio.PrineRex.Setup;
    using WelmeVio.Custom;
    using WelmeVio.Logging;
    using WelmeVio.Runtime;
    using WelmeVio.Software;

    /// <summary>
    /// This class extends the behaviour of the ExceptionCatchingProgram class to
    /// record a PrineRex incident if an exception is encountered.
    /// </summary>
    public abstract class PrineRexExceptionCatchingProgram : ExceptionCatchingProgram
    {
        /// <summary>
        /// Performs the set up tasks before the program is initialized
        /// </summary>
        protected override void PreInitialize()
        {
            // Base set-up runs first, so product details are applied on top of whatever it
            // prepares.
            base.PreInitialize();

            // One provider instance is shared by both settings, so both report the same software
            // details.
            var infoProvider = new PrineRexSoftwareInfoProvider();
            CustomBuild.SoftwareInfoProvider = infoProvider;
            Software.SoftwareInfoProvider = infoProvider;
        }

        /// <summary>
        /// Records an incident if the exceptionObject is an instance of <see cref="Exception"/>
        /// </summary>
        /// <param name="method">The exception catch method</param>
        /// <param name="exceptionTypeDescription">A description of the exception type</param>
        /// <param name="exceptionObject">An instance of <see cref="Exception"/> or <see cref="ThreadAbortException"/>.</param>
        protected override void HandleException(ExceptionCatchMethod method, string exceptionTypeDescription, object exceptionObject)
        {
            // Thrown objects that are not Exceptions skip the incident and go straight to the base
            // handling.
            if (exceptionObject is Exception e)
            {
                try
                {
                    IncidentLog.CreateForException(e);
                }
                catch (Exception Ex)
                {
                    // A failure to record the incident is only logged, so it never hides the
                    // original exception or stops the base handling.
                    EventLog.AlternateLog("HandleException-Incident", "Failed to create request incident: " + Ex.ToString());
                }
            }

            // This runs whether or not the incident was recorded.
            base.HandleException(method, exceptionTypeDescription, exceptionObject);
        }
    }
}
