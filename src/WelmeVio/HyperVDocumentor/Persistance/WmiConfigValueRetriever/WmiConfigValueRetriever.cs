using System;
using System.Management;
using System.Xml;
using WelmeVio.HyperVDocumentator.Utility;

namespace WelmeVio.HyperVDocumentor.Persistance.WmiConfigValueRetriever
{
    /// <summary>
    /// Reads values from the host's Hyper-V WMI provider: key is a WQL query and parameter the
    /// property read from its first result; the key "GetGuestOSName" asks for the operating
    /// system of the machine named by parameter. Where WMI can't be reached the value is empty.
    /// </summary>
    public class WmiConfigValueRetriever : IConfigValueRetriever
    {
        private const string VirtualizationNamespace = @"root\virtualization";

        public string GetValue(string key, string parameter)
        {
            try
            {
                if (key == "GetGuestOSName")
                    return GetGuestOSName(parameter);

                using (var searcher = new ManagementObjectSearcher(VirtualizationNamespace, key))
                {
                    foreach (ManagementBaseObject result in searcher.Get())
                    {
                        object value = result[parameter];
                        if (value is string[])
                            return string.Join(",", (string[])value);
                        return value == null ? null : value.ToString();
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                DiagnosticHelperUtility.WriteTraceLine(string.Format("WMI value for:{0} not available, exception:{1}", key, ex.Message));
                return "";
            }
        }

        /// <summary>
        /// The guest reports its operating system to the host through the key-value exchange
        /// component (its OSName item).
        /// </summary>
        private static string GetGuestOSName(string machineName)
        {
            string query = string.Format("SELECT * FROM Msvm_ComputerSystem WHERE ElementName=\"{0}\"", machineName.Replace("\\", "\\\\").Replace("\"", "\\\""));
            using (var searcher = new ManagementObjectSearcher(VirtualizationNamespace, query))
            {
                foreach (ManagementObject system in searcher.Get())
                {
                    foreach (ManagementObject kvp in system.GetRelated("Msvm_KvpExchangeComponent"))
                    {
                        string[] items = kvp["GuestIntrinsicExchangeItems"] as string[];
                        if (items == null)
                            continue;
                        foreach (string item in items)
                        {
                            XmlDocument document = new XmlDocument();
                            document.LoadXml(item);
                            XmlNode name = document.SelectSingleNode("/INSTANCE/PROPERTY[@NAME='Name']/VALUE");
                            if (name != null && name.InnerText == "OSName")
                            {
                                XmlNode data = document.SelectSingleNode("/INSTANCE/PROPERTY[@NAME='Data']/VALUE");
                                return data == null ? "" : data.InnerText;
                            }
                        }
                    }
                }
            }
            return "";
        }
    }
}
