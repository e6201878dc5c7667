/*
 * A plain list of suspicious file records whose data contract names each element SuspiciousFile,
 * with an empty namespace.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WelmeVio.Ransomware.Rules.Common
{
    [CollectionDataContract (Namespace = "", ItemName = "SuspiciousFile")]
    public class SuspiciousFileSerializableList : List<SuspiciousFileSerializable>
    {
        public SuspiciousFileSerializableList()
        {
        }

        public SuspiciousFileSerializableList (IEnumerable<SuspiciousFileSerializable> suspiciousFiles) : base (suspiciousFiles)
        {

        }
    }
}
