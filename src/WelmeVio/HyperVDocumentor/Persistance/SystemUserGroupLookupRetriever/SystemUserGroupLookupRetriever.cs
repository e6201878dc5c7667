/*
 * Translates a security identifier string into its account name and traces the key first; the
 * parameter argument is not used.
 */
using WelmeVio.HyperVDocumentator.Utility;
using System;
using System.Security.Principal;

namespace WelmeVio.HyperVDocumentor.Persistance.SystemUserGroupLookupRetriever
{
    public class SystemUserGroupLookupRetriever : IConfigValueRetriever
    {
        public string GetValue(string key, string parameter)
        {
            DiagnosticHelperUtility.WriteTraceLine(string.Format("Retriving username by SSID: {0}", key));
            try
            {
                return ((NTAccount)new SecurityIdentifier(key).Translate(typeof(NTAccount))).Value;
            }
            catch (Exception ex)
            {
                // Any failure, such as a malformed identifier or one that cannot be mapped, is
                // traced and returned as an empty string instead of thrown.
                DiagnosticHelperUtility.WriteTraceLine(string.Format("Can't find Username for SSID:{0}, exception:{1}", key, ex.Message));
                return "";
            }
        }
    }
}
