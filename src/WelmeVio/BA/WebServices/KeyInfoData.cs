/*
 * Plain settable data for one product key's licensing details, filled when KeyInfoQuery
 * deserializes a JSON reply into KeyInfoList.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.WebServices
{
    public class KeyInfoData
    {
        public string productKey { get; set; }
        public string orderNumber { get; set; }
        public string organizationName { get; set; }
        public string productName { get; set; }
        public string capability { get; set; }
        public int maxActivations { get; set; }
        public int currentActivations { get; set; }
        public string backupCareExpiry { get; set; }
        public string worksWith { get; set; }

        /// <summary>
        /// Stays null unless the deserialized reply supplies it.
        /// </summary>
        public Dictionary<string, string> errors { get; set; }
    }
}
