/*
 * Carries what a connection test between a backup workstation and its protector needs: a way to
 * request protector access, plus the machine name and job key. Both references are set once in a
 * constructor and then only read.
 */
using System;

namespace WelmeVio.BA.BackupEngines
{
    /// <summary>
    /// Informazioni necessarie per effettuare la connessione tra una postazione di backup 
    /// e il suo protector.
    /// </summary>
    [Serializable]
    public sealed class ConnectionTesterInfoImpl : IConnectionTesterInfo
    {
        private readonly ICanRequestProtectorAccess _protectorAccess;
        private readonly IMachineNameJobKey _machineNameJobKey;

        /// <summary>
        /// Casts the single engine object to both interfaces, so both properties refer to that same
        /// engine.
        /// </summary>
        public ConnectionTesterInfoImpl(BackupEngine backupEngine)
            : this((ICanRequestProtectorAccess)backupEngine, (IMachineNameJobKey)backupEngine)
        {
        }

        /// <summary>
        /// Leaves ProtectorAccess null, so any code reading that property must allow for null.
        /// </summary>
        public ConnectionTesterInfoImpl(IMachineNameJobKey machineNameJobKey)
            : this(null, machineNameJobKey)
        {
        }

        private ConnectionTesterInfoImpl(
            ICanRequestProtectorAccess protectorAccess,
            IMachineNameJobKey machineNameJobKey)
        {
            _protectorAccess = protectorAccess;
            _machineNameJobKey = machineNameJobKey;
        }

        public ICanRequestProtectorAccess ProtectorAccess
        {
            get { return _protectorAccess; }
        }

        public IMachineNameJobKey MachineNameJobKey
        {
            get { return _machineNameJobKey; }
        }

    }

}
