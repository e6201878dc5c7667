using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Cloud
{
    /// <summary>
    /// Reads and writes Azure storage connection strings: "key=value" pairs separated by ';', of
    /// which AccountName and AccountKey (or a SharedAccessSignature) say whose storage it is.
    /// </summary>
    public static class AzureConnectionStringHelper
    {
        private const string AccountNameKey = "AccountName";
        private const string AccountKeyKey = "AccountKey";
        private const string SharedAccessSignatureKey = "SharedAccessSignature";
        private const string BlobEndpointKey = "BlobEndpoint";

        private static Dictionary<string, string> Parse(string connectionString)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return values;
            }
            foreach (var part in connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = part.IndexOf('=');
                if (equals <= 0)
                {
                    return null;
                }
                values[part.Substring(0, equals).Trim()] = part.Substring(equals + 1).Trim();
            }
            return values;
        }

        public static string CreateConnectionString(string accountName, string accountKey)
        {
            return string.Format("DefaultEndpointsProtocol=https;{0}={1};{2}={3};EndpointSuffix=core.windows.net",
                AccountNameKey, accountName, AccountKeyKey, accountKey);
        }

        /// <summary>
        /// The account the connection string names, or an empty string when it names none.
        /// </summary>
        public static string GetAccountName(string connectionString)
        {
            var values = Parse(connectionString);
            if (values != null && values.TryGetValue(AccountNameKey, out var accountName))
            {
                return accountName;
            }
            return string.Empty;
        }

        /// <summary>
        /// True when the string is well formed and says both whose storage it is and how to sign in.
        /// </summary>
        public static bool ValidateConnectionString(string connectionString)
        {
            var values = Parse(connectionString);
            if (values == null || values.Count == 0)
            {
                return false;
            }
            var hasAccount = values.ContainsKey(AccountNameKey) || values.ContainsKey(BlobEndpointKey);
            var hasCredentials = values.ContainsKey(AccountKeyKey) || values.ContainsKey(SharedAccessSignatureKey);
            return hasAccount && hasCredentials && values.Values.All(v => v.Length > 0);
        }
    }
}
