using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using WelmeVio.Core;
using WelmeVio.Logging;
using WelmeVio.Preferences;

namespace WelmeVio
{
    /// <summary>
    /// The base of the suite's programs. Main runs the steps a program overrides, in order:
    /// PreInitialize, PostInitialize, CreateMainForm (a program with a form runs it until it is
    /// closed) and PostFinalize, which runs in every case. Any exception that escapes, whether from
    /// these steps, a form's thread or another thread, goes to HandleException.
    /// </summary>
    public abstract class ExceptionCatchingProgram
    {
        /// <summary>Set by the service process, which hosts the daemons.</summary>
        public static bool IsBAService;

        /// <summary>
        /// What every program does before its own set-up: the parts built into the program's
        /// assemblies register what they offer (their AssemblyInitializers), and the threads it
        /// starts show texts in the language of the basic preferences.
        /// </summary>
        public static void DefaultPreInitialize()
        {
            DynamicInitializer.Initialize();

            string languageCode = BasicPreferences.GetInstance().LanguageCode;
            if (string.IsNullOrEmpty(languageCode))
                return;
            try
            {
                CultureInfo culture = CultureInfo.GetCultureInfo(languageCode);
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            catch (CultureNotFoundException e)
            {
                EventLog.LogError(ErrorLevel.Warning, "ExceptionCatchingProgram", "", "Unknown language '" + languageCode + "'", e);
            }
        }

        public void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
            {
                HandleException(ExceptionCatchMethod.AppDomainUnhandledException, "Unhandled exception", e.ExceptionObject);
            };
            Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e)
            {
                HandleException(ExceptionCatchMethod.ApplicationThreadException, "Unhandled exception on the form's thread", e.Exception);
            };

            try
            {
                LogCmdLine(Environment.CommandLine);
                PreInitialize();
                PostInitialize();
                Form mainForm = CreateMainForm();
                if (mainForm != null)
                {
                    try
                    {
                        Application.Run(mainForm);
                    }
                    catch (ObjectDisposedException) when (mainForm.IsDisposed)
                    {
                        // A form that closes itself in its Load handler, its work done, is disposed
                        // there under Mono before Run shows it; the program has ended normally.
                    }
                }
            }
            catch (Exception e)
            {
                HandleException(ExceptionCatchMethod.ExceptionCatchingProgramCode, "Exception in the program", e);
            }
            finally
            {
                PostFinalize();
            }
        }

        /// <summary>The program's window; null for a program without one.</summary>
        protected abstract Form CreateMainForm();

        protected virtual void PreInitialize()
        {
            DefaultPreInitialize();
        }

        protected virtual void PostInitialize()
        {
        }

        protected virtual void PostFinalize()
        {
        }

        protected virtual void LogCmdLine(string cmdLine)
        {
            EventLog.LogDebug(GetType().Name, "Started", cmdLine);
        }

        /// <summary>Logs the exception (any thrown object) as critical.</summary>
        protected virtual void HandleException(ExceptionCatchMethod method, string exceptionTypeDescription, object exceptionObject)
        {
            Exception exception = exceptionObject as Exception;
            string description = exceptionTypeDescription + " (" + method + ")";
            if (exception != null)
                EventLog.LogError(ErrorLevel.Critical, GetType().Name, "", description, exception);
            else
                EventLog.LogError(ErrorLevel.Critical, GetType().Name, "", description, Convert.ToString(exceptionObject));
        }
    }
}
