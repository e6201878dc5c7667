using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace LazarusBackupConfig {
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "https://www.backupvendor.example/types")]
    [XmlRootAttribute(Namespace = "https://www.backupvendor.example/types", IsNullable = false)]
    public enum BackupType {
        Full,
        Incremental,
    }
}
