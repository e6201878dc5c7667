/*
 * Runs wmic.exe through ExternalToolExecuteHelper, either with a caller's command line or to list
 * the partition indexes of one disk by parsing its raw XML output.
 */
namespace WelmeVio.WMI
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using HelperApplications;
    using Logging;

    public class WMICHelper
    {

        static readonly string WMICExe = "wmic.exe";

        public static IList<uint> GetPartitionIndexes (uint diskIndex)
        {
            IList<uint> result = new List<uint>();
            // For disk 1 the command becomes PARTITION where "DiskIndex=1" get Index,Name
            // /FORMAT:RAWXML, and that output is loaded as XML below.
            string wmicCommandLine = @"PARTITION where ""DiskIndex={0}"" get Index,Name /FORMAT:RAWXML";

            wmicCommandLine = string.Format(wmicCommandLine, diskIndex);

            try
            {
                var wmicOutput = ExternalToolExecuteHelper.Execute(WMICExe, wmicCommandLine);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(wmicOutput);
                // Selects the Index value of each returned instance; values that do not parse as
                // uint are skipped.
                XmlNodeList partitionIndexNodes = doc.SelectNodes("//INSTANCE/PROPERTY[@NAME=\"Index\"]/VALUE");
                foreach (XmlNode partitionIndexNode in partitionIndexNodes)
                {
                    uint partitionIndex;
                    if (uint.TryParse(partitionIndexNode.InnerText, out partitionIndex))
                    {
                        result.Add(partitionIndex);
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure is logged and the list built so far is returned, which is empty if the
                // tool run or XML load failed.
                EventLog.LogUnhandledException(null, "1", ex);
            }
            return result;
        }



        public static string WMICExecute (string commandLine)
        {
            return ExternalToolExecuteHelper.Execute(WMICExe, commandLine);
        }
    }
}
