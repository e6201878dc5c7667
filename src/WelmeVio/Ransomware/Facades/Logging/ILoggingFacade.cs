/*
 * Describes info and error logging, where the error method takes an optional exception.
 */
namespace WelmeVio.Ransomware.Facades.Logging
{
    using System;

    public interface ILoggingFacade
    {
        void Log(string message);

        void LogError(string message, Exception exception = null);
    }
}
