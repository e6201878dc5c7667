/*
 * Writes every message both to the console and to the event log, as a debug entry under the
 * VMInstantBoot source. The level helpers differ only in console color, so errors, warnings and
 * verbose lines look alike in the event log.
 */
using WelmeVio.Logging;
using System;

namespace VMInstantBoot
{
    static class InstantBootLogger
    {
        public static void Log(string message)
        {
            Console.WriteLine(message);
            EventLog.LogDebug("VMInstantBoot", message);
        }

        public static void Log(string message, ConsoleColor color)
        {
            // The previous color is restored in finally, so a failing write does not leave the
            // console recolored.
            var fc = Console.ForegroundColor;
            Console.ForegroundColor = color;
            try
            {
                Log(message);
            }
            finally
            {
                Console.ForegroundColor = fc;
            }
        }

        public static void LogError(string message)
        {
            Log(message, ConsoleColor.Red);
        }

        public static void LogVerbose(string message)
        {
            Log(message, ConsoleColor.Green);
        }

        public static void LogWarning(string message)
        {
            Log(message, ConsoleColor.Cyan);
        }

        public static void LogError(Exception e)
        {
            LogError($"ERROR:\n{e}");
        }
    }
}
