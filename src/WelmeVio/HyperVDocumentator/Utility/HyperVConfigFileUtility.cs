using System.Collections.Generic;

namespace WelmeVio.HyperVDocumentator.Utility
{
    public static class HyperVConfigFileUtility
    {
        /// <summary>
        /// Appends the values read from a configuration file to a member list; a property the file
        /// does not hold comes back as null and adds nothing.
        /// </summary>
        public static void PopulateMemberList<T>(List<T> memberList, IEnumerable<T> values)
        {
            if (values == null)
                return;
            memberList.AddRange(values);
        }
    }
}
