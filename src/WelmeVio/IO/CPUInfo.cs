/*
 * Reads processor details from WMI by querying the Win32_Processor class and wrapping one returned
 * management object per CPUInfo instance. GetProcessor walks the query results to the requested
 * zero-based position, and FirstProcessor caches position 0 in a static field. The string
 * properties read named values from the wrapped object and trim them. Dump runs a fresh query of
 * its own and prints every processor to the console.
 */
using System;
using System.Linq;
using System.Management;

namespace WelmeVio.IO
{
    [Serializable]
    public class CPUInfo
    {
        private static CPUInfo firstProcessor;
        /// <summary>
        /// The cache is only filled by a non-null result, so when the lookup fails, every access
        /// runs the WMI query again.
        /// </summary>
        public static CPUInfo FirstProcessor => firstProcessor ?? (firstProcessor = GetProcessor(0));

        /// <summary>
        /// Gets the win32 processor objects.
        /// </summary>
        /// <returns>The list of processors</returns>
        private static ManagementObjectCollection GetWin32ProcessorObjects()
        {
            // Selects every Win32_Processor instance in the root\cimv2 namespace. The results are
            // fetched when Get is called.
            ManagementObjectSearcher search = new ManagementObjectSearcher("root\\cimv2", "select * from Win32_Processor");
            return search.Get();
        }

        /// <summary>
        /// Gets the processor.
        /// </summary>
        /// <param name="number">The processor number.</param>
        public static CPUInfo GetProcessor(int number)
        {
            // Any exception from the query or the enumeration is swallowed, and the method falls
            // through to return null.
            try
            {
                ManagementObjectCollection collection = GetWin32ProcessorObjects();

                int current = 0;
                // Counts in enumeration order. For example, number 1 returns the second object. A
                // negative number, or one at or past the count, leaves the loop and returns null.
                foreach (ManagementObject processorInfo in collection)
                {
                    if (current == number)
                    {
                        return new CPUInfo(processorInfo);
                    }
                    current++;
                }
            }
            catch
            {
            }
            return null;
        }

        private ManagementObject processorInfo;

        private CPUInfo(ManagementObject processorInfo)
        {
            this.processorInfo = processorInfo;
        }

        /// <summary>
        /// Gets the device ID.
        /// </summary>
        /// <value>The device ID.</value>
        public string DeviceID
        {
            get
            {
                // A missing (null) value yields an empty string instead of null, so callers never
                // get null from these properties.
                if (processorInfo["DeviceID"] != null)
                {
                    return processorInfo["DeviceID"].ToString().Trim();
                }
                return "";
            }
        }

        /// <summary>
        /// Gets the manufacturer.
        /// </summary>
        /// <value>The manufacturer.</value>
        public string Manufacturer
        {
            get
            {
                if (processorInfo["Manufacturer"] != null)
                {
                    return processorInfo["Manufacturer"].ToString().Trim();
                }
                return "";
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                if (processorInfo["Name"] != null)
                {
                    return processorInfo["Name"].ToString().Trim();
                }
                return "";
            }
        }

        /// <summary>
        /// Gets the processor ID.
        /// </summary>
        /// <value>The processor ID.</value>
        public string ProcessorID
        {
            get
            {
                if (processorInfo["ProcessorID"] != null)
                {
                    return processorInfo["ProcessorID"].ToString().Trim();
                }

                return "";
            }
        }

        /// <summary>
        /// Dumps this instance.
        /// </summary>
        public void Dump()
        {
            // Ignores this instance's wrapped object and lists all processors. Each one gets four
            // values, followed by a blank separator.
            ManagementObjectCollection collection = GetWin32ProcessorObjects();
            foreach (ManagementObject processorInfo in collection)
            {
                Console.Out.WriteLine(processorInfo["DeviceID"]);
                Console.Out.WriteLine(processorInfo["Manufacturer"]);
                Console.Out.WriteLine(processorInfo["Name"]);
                Console.Out.WriteLine(processorInfo["ProcessorID"]);
                Console.Out.WriteLine("\n");
            }
        }
    }
}
