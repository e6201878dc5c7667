/*
 * Turns web-service control calls into serializable command objects and hands each one to an
 * ICommandInvoker through the CommandService base's Invoke. A process-wide proxy must be installed
 * with SetInstance before the parameterless GetInstance is used. GetInstance(ICommandInvoker)
 * instead builds a separate proxy that is not shared. Each public method creates one command,
 * invokes it and returns nothing to the caller.
 */
using System;
using System.Runtime.CompilerServices;
using WelmeVio.Commands.Remoting;
using WelmeVio.BA.WebServices.Daemons.Core.Commands;
using IDesign.Helpers;

namespace WelmeVio.BA.WebServices.Daemons.Core
{
    [Serializable]
    public class WebServiceDaemonProxy : CommandService
    {
        #region Static
        /// <summary>
        /// Shared proxy. It is written only by SetInstance and read by GetInstance(bool); both are
        /// static and Synchronized, so they lock on the type object and never see a half-done swap.
        /// </summary>
        static WebServiceDaemonProxy StaticInstance;

        /// <summary>
        /// Gets the instance for this WebServiceDaemonProxy.
        /// </summary>
        /// <returns>The instance for this WebServiceDaemonProxy.</returns>
        public static WebServiceDaemonProxy GetInstance()
        {
            return GetInstance(false);
        }

        /// <summary>
        /// Gets the instance for this WebServiceDaemonProxy.
        /// </summary>
        /// <returns>The instance for this WebServiceDaemonProxy.</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static WebServiceDaemonProxy GetInstance(bool dontCauseException)
        {
            // Null means SetInstance has not run yet. With dontCauseException true the caller gets
            // null; otherwise an InvalidOperationException is thrown.
            if (StaticInstance == null)
            {
                if (dontCauseException)
                    return null;
                throw new InvalidOperationException("Please call SetInstance before calling GetInstance");
            }
            return StaticInstance;
        }

        /// <summary>
        /// Gets an instance based on the provided command invoker.
        /// </summary>
        /// <returns>The instance based on the provided command invoker.</returns>
        public static WebServiceDaemonProxy GetInstance(ICommandInvoker commandInvoker)
        {
            // The new proxy is not stored, so every call returns a fresh object and StaticInstance
            // is left unchanged.
            return new WebServiceDaemonProxy(commandInvoker);
        }

        /// <summary>
        /// Assigns the singleton instance of this WebServiceDaemonProxy based on the provided command invoker.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SetInstance(ICommandInvoker commandInvoker)
        {
            // Replaces any earlier shared proxy. Callers that already hold the old one keep using
            // its invoker.
            StaticInstance = new WebServiceDaemonProxy(commandInvoker);
        }
        #endregion Static

        #region Constructors

        /// <summary>
        /// Creates a new WebServiceDaemonProxy based on the provided command invoker.
        /// </summary>
        WebServiceDaemonProxy(ICommandInvoker commandInvoker)
            : base(commandInvoker)
        { }
        #endregion Constructors

        #region Public Methods

        public void StartWebService()
        {
            WebServiceStartCommand command = new WebServiceStartCommand();
            // The invoker receives the command; its Execute calls WebService.Instance.Start on
            // whichever side runs it.
            command = Invoke(command);
        }

        public void StopWebService()
        {
            WebServiceStopCommand command = new WebServiceStopCommand();
            command = Invoke(command);
        }

        public void RestartWebService()
        {
            WebServiceRestartCommand command = new WebServiceRestartCommand();
            command = Invoke(command);
        }

        /// <summary>
        /// The settings object is stored in the command, so it travels with it through the invoker.
        /// </summary>
        public void UpdateWebService(ICentralAdminConfigurableSettings settings)
        {
        	WebServiceUpdateSettingsCommand command = new WebServiceUpdateSettingsCommand(settings);
        	command = Invoke(command);
        }

        #endregion Public Methods
    }
}
