namespace WelmeVio.FileCatalogue.BackupManagement {
    /// <summary>
    /// Represents what was backed up as a Backup Set
    /// </summary>
    public enum BackupContentType {
        /// <summary>
        /// This includes all non-editable Operating System files (System State). Need to be backed up for a complete backup of the machine
        /// </summary>
        SystemState,
        /// <summary>
        /// Represents devices that are not mounted as Drives on Windows but are required by W2K3 ASR to perform a system recovery. 
        /// </summary>
        ASR,
        /// <summary>
        /// Entire contents of a machine: Volumes and ASR Device (for W2K3)
        /// </summary>
        BareMetal,
        /// <summary>
        /// Represents a Volume Level backup from NT Backup
        /// </summary>
        Volume,
        /// <summary>
        /// Represents a File/Folder Level backup from NT Backup
        /// </summary>
        File,
        /// <summary>
        /// Represents an application specific volume writer VSS backup (i.e HyperV, SQL, Exchange)
        /// </summary>
        VSSApplication,
        /// <summary>
        /// Mailbox, Database and CSV come after VSSApplication, and their implicit values depend on
        /// their order. Inserting a member before them shifts those values.
        /// </summary>
        Mailbox,
        Database,
        ///<summary>
        /// a BETTER way to transfer data between DBs and/or webservice via csv as opposed to wasteful flat files
        ///</summary>
        CSV,
    }
}
