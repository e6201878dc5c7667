/*
 * A plain list of message strings whose data contract writes each item as a WarningMessage
 * element, with an empty namespace.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WelmeVio.Ransomware.Rules.Common
{
    [CollectionDataContract (Namespace = "", ItemName = "WarningMessage")]
    public class WarningMessageSerializableList : List<string>
    {
        public WarningMessageSerializableList()
        {
        }

        public WarningMessageSerializableList (IEnumerable<string> warningMessages) : base (warningMessages)
        {
        }
    }
}
