namespace LazarusBackupConfig {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.prinerex.com/types")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.prinerex.com/types", IsNullable=false)]
    public enum BackupType {
        
        Full,
        
        Incremental,
    }
}
