/*
 * Creates, removes and checks Windows shares through WMI's Win32_Share class. Create calls the
 * class-level Create method with a filled parameter object. Delete and IsShared bind to one share
 * instance by an object path whose Name key passes through EscapeObjectPathValue. Each operation
 * turns the WMI ReturnValue into a bool and logs through the event log helper. A
 * ManagementException is caught and reported as false, so callers see that kind of failure only as
 * a false result.
 */
using System;
using System.Management;

namespace WelmeVio.WMI
{
    public static class Win32_Share
    {
        /// <summary>
        /// Shares path under the name share, returning true on success and false on any reported
        /// error.
        /// </summary>
        public static bool Create(string path, string share, string description)
        {
            try
            {

                using (ManagementClass managementClass = new ManagementClass("Win32_Share"))
                {


                    // Get the parameters for the method
                    ManagementBaseObject inParams = managementClass.GetMethodParameters("Create");
                    inParams["Description"] = description;
                    inParams["Name"] = share;
                    inParams["Path"] = path;
                    // Type is fixed at 0 for every share this method creates.
                    inParams["Type"] = 0;

                    // Execute the method
                    ManagementBaseObject outParams = managementClass.InvokeMethod("Create", inParams, null);
                    uint returnValue = (uint)outParams.Properties["ReturnValue"].Value;

                    switch (returnValue)
                    {
                        // Return code 22 is accepted alongside 0 and logged as a successful share;
                        // any other code is logged with its number and gives false.
                        case 0:
                        case 22:
                            Logging.EventLog.AlternateLog("Win32_Share", $"Shared {path} as {share}");
                            return true;

                        default:
                            Logging.EventLog.AlternateLog("Win32_Share", $"Failed to share {path} as {share} with error {returnValue}");
                            return false;

                    }
                }

            }
            catch (ManagementException ex)
            {
                Logging.EventLog.AlternateLog("Win32_Share", $"Failed to share {path} as {share} with exception: {ex.Message}");
                return false;
            }

        }

        public static bool Delete(string share)
        {

            try
            {

                // The share name goes into a quoted object path key, so it is escaped first; for
                // example, a name like a'b becomes Name='a\'b'.
                using (ManagementObject managementObject = new ManagementObject("root\\cimv2", $"Win32_Share.Name='{EscapeObjectPathValue(share)}'", null))
                {
                    // The delete method takes no input parameters, so null is passed for both the
                    // parameter object and the options.
                    ManagementBaseObject outParams = managementObject.InvokeMethod("delete", null, null);
                    uint returnValue = (uint)outParams.Properties["ReturnValue"].Value;
                    if (returnValue == 0)
                    {
                        Logging.EventLog.AlternateLog("Win32_Share.Delete", $"Deleted share {share}");
                        return true;
                    }
                    else
                    {
                        Logging.EventLog.AlternateLog("Win32_Share.Delete", $"Failed to delete share {share} with error {returnValue}");
                        return false;
                    }
                }

            }
            catch (ManagementException ex)
            {
                Logging.EventLog.AlternateLog("Win32_Share.Delete", $"Failed to delete share {share} with exception: {ex.Message}");
                return false;
            }

        }

        /// <summary>
        /// Binds to the named share and reads the ReturnValue of GetAccessMask. Only a nonzero code
        /// yields true.
        /// </summary>
        public static bool IsShared(string share)
        {
            try
            {

                using (ManagementObject managementObject = new ManagementObject("root\\cimv2", $"Win32_Share.Name='{EscapeObjectPathValue(share)}'", null))
                {
                    ManagementBaseObject outParams = managementObject.InvokeMethod("GetAccessMask", null, null);
                    uint returnValue = (uint)outParams.Properties["ReturnValue"].Value;
                    return (returnValue != 0);
                }
            }
            catch (ManagementException ex)
            {
                // A share that does not exist surfaces as NotFound and is returned as false
                // without logging. Other WMI errors are logged first.
                if (ex.ErrorCode != ManagementStatus.NotFound)
                {
                    WelmeVio.Logging.EventLog.AlternateLog("Win32_Share.IsShared", $"Failed to get access mask for share {share} with exception: {ex.Message}");
                }
                return false;
            }
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; the reverse order would double the
        /// backslash just added before each quote. A null value returns null, which the
        /// interpolation renders as an empty key, Name=''.
        /// </summary>
        private static string EscapeObjectPathValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

    }
}
