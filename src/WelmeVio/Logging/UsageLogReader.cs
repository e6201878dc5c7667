/*
 * Reads usage log files written by UsageLog: the header is expected on the first line and each
 * event on a line of its own, recognized by the JSON property names it contains rather than by
 * parsing. Files are opened with FileShare.ReadWrite, so reading works while a process still holds
 * the file open for writing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using WelmeVio.Text;

namespace WelmeVio.Logging
{
    public static class UsageLogReader
    {
        // It is more efficient to use the C# string ReadLine method instead of the performance dumb RegEx
        public static string ReadHeader(string fullpath)
        {
            // Returns an empty string when the file is empty or its first line lacks the header
            // keys; only the first line is examined.
            using (FileStream fileStream = File.Open(fullpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(fileStream))
            {
                string firstLine = reader.ReadLine();
                if (firstLine != null && IsUsageLogHeader(firstLine))
                {
                    return firstLine;
                }
            }
            return "";
        }

        public static string[] ReadEvents(string fullpath)
        {
            List<string> events = new List<string>();
            using (FileStream fileStream = File.Open(fullpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(fileStream))
            {
                while (reader.Peek() >= 0)
                {
                    string line = reader.ReadLine();
                    // Lines without both event keys are skipped.
                    if (IsUsageEvent(line))
                    {
                        events.Add(line);
                    }
                }
            }
            return events.ToArray();
        }

        /// <summary>
        /// Takes the text after the last dot of the name without extension, so
        /// Usage.App.12093045.4321.log gives 4321; no dot, or text that is not a number, gives 0.
        /// </summary>
        public static int GetProcessIdFromUsageLogName(string logFullPath)
        {
            int processId = 0;
            string fileName = Path.GetFileNameWithoutExtension(logFullPath);
            int lastDot = fileName.LastIndexOf(".");
            if (lastDot > 0)
            {
                string processIdText = fileName.Substring(lastDot + 1);
                int.TryParse(processIdText, out processId);
            }
            return processId;
        }

        public static bool IsUsageEvent(string line)
        {
            // A match only needs both quoted keys followed by a colon, such as "Category": and
            // "Time":, anywhere in the line.
            string categoryKey = string.Format("\"{0}\":", "Category");
            string timeKey = string.Format("\"{0}\":", "Time");
            return line.Contains(categoryKey) && line.Contains(timeKey);
        }

        public static bool IsUsageLogHeader(string line)
        {
            string productIdKey = string.Format("\"{0}\":", "ProductId");
            string installationIdKey = string.Format("\"{0}\":", "StatisticsInstallationId");
            return line.Contains(productIdKey) && line.Contains(installationIdKey);
        }
    }
}
