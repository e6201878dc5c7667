/*
 * Decides whether a server's Exchange installation still needs Service Pack 2 by reading version
 * numbers out of a free-text version string. NeedToInstallExchange2003SP2 passes
 * serverInfo.Version to ParseExchangeVersion, which needs both a "Version X.Y" and a "Build N"
 * part. If either is missing or will not parse, the parser returns an empty Version, which the
 * caller treats as "not needed". GetExchangeVersionWMI separately asks the local Exchange WMI
 * provider for its version string.
 */
using WelmeVio.Core;
using System;

namespace WelmeVio.SupportedApplications.Exchange
{
    public class CheckExchange2003SP2
    {
        public bool NeedToInstallExchange2003SP2(ServerInfo serverInfo)
        {
            Version verBuildRev;

            verBuildRev = ParseExchangeVersion(serverInfo.Version);
            // An empty Version (0.0) is the parser's failure marker, so an unreadable or missing
            // version string never asks for an install.
            if (verBuildRev == new Version())
                return false;

            // Only 6.5 builds below 7638 qualify: "Version 6.5 (Build 7226.6)" gives 6.5.7226 and
            // returns true, while build 7638 or any other major/minor gives false.
            if (verBuildRev.Major == 6 && verBuildRev.Minor == 5 && verBuildRev.Build < 7638)
            {
                return true;
            }

            return false;
        }

        private Version ParseExchangeVersion(string verStr)
        {
            Version verBuildRev = new Version();

            if (String.IsNullOrEmpty(verStr))
                return verBuildRev;

            // Group 1 is the literal word and groups 2 and 3 are the numbers; IgnoreCase lets
            // "version" or "BUILD" match too, and ECMAScript limits \d to ASCII digits.
            string exchangeVersionPattern = @"(Version)\s+(\d+)\.(\d+)";
            string exchangeBuildPattern = @"(Build)\s+(\d+)";
            System.Text.RegularExpressions.RegexOptions options = System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.ECMAScript | System.Text.RegularExpressions.RegexOptions.IgnoreCase;

            System.Text.RegularExpressions.Regex exchangeVerRegex = new System.Text.RegularExpressions.Regex(exchangeVersionPattern, options);
            System.Text.RegularExpressions.Regex exchangeBuildRegex = new System.Text.RegularExpressions.Regex(exchangeBuildPattern, options);

            System.Text.RegularExpressions.Match versionMatch = exchangeVerRegex.Match(verStr);
            System.Text.RegularExpressions.Match buildMatch = exchangeBuildRegex.Match(verStr);

            if (!versionMatch.Success)
                return verBuildRev;
            if (!buildMatch.Success)
                return verBuildRev;

            int majorVer = 0, minorVer = 0, build = 0;
            int groupNr = 0;

            // Groups start with group 0, the whole match, so groupNr equals the group index; a
            // number too large for int fails TryParse and yields the empty Version.
            foreach (System.Text.RegularExpressions.Group gr in versionMatch.Groups)
            {
                System.Text.RegularExpressions.CaptureCollection cc = gr.Captures;

                foreach (System.Text.RegularExpressions.Capture ca in cc)
                {
                    if (groupNr == 2 && !int.TryParse(ca.ToString(), out majorVer))
                        return verBuildRev;

                    if (groupNr == 3 && !int.TryParse(ca.ToString(), out minorVer))
                        return verBuildRev;
                }
                groupNr++;
            }

            groupNr = 0;

            foreach (System.Text.RegularExpressions.Group gr in buildMatch.Groups)
            {
                System.Text.RegularExpressions.CaptureCollection cc = gr.Captures;

                foreach (System.Text.RegularExpressions.Capture ca in cc)
                {
                    if (groupNr == 2 && !int.TryParse(ca.ToString(), out build))
                        return verBuildRev;
                }
                groupNr++;
            }

            // For "Version 6.5 (Build 7638.2)" this builds 6.5.7638; the ".2" after the build
            // number is not captured.
            verBuildRev = new Version(majorVer, minorVer, build);
            return verBuildRev;
        }

        /// <summary>
        /// Returns ExchangeVersion from the first Exchange_Server instance in
        /// root\MicrosoftExchangeV2 on the local machine, or null when there is no instance or any
        /// step throws.
        /// </summary>
        private string GetExchangeVersionWMI()
        {
            string queryExchange = "select * FROM Exchange_Server";

            try
            {
                System.Management.ManagementScope scope = new System.Management.ManagementScope(@"\\.\root\MicrosoftExchangeV2");
                scope.Connect();

                using (System.Management.ManagementObjectSearcher mos = new System.Management.ManagementObjectSearcher(scope, new System.Management.SelectQuery(queryExchange)))
                {
                    foreach (System.Management.ManagementObject mo in mos.Get())
                    {
                        return mo["ExchangeVersion"].ToString();
                    }
                }
            }
            catch
            {
            }

            return null;
        }
    }
}
