/*
 * Given a host name as the key, lists the iSCSI targets that host offers. It builds an iSCSI
 * destination on a new file-copy engine, points it at the host, and has an options control fetch
 * the target names.
 */
using System.Collections.Generic;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Fixed.Controls;
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.WebAPI.Controllers
{
    public class ISCSIController 
    {
        public List<string> Get(string key)
        {
            var lHost = key;
            // A destination of the file engine, as that engine makes its own iSCSI destinations.
            var lEngine = BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.FileCopyEngine);
            var lIscsi = new ISCSIForDirectory(lEngine.EngineCapabilities, lEngine);
            lIscsi.ServerName = lHost;
            var lOpt = new ISCSIOptionsControl(lIscsi);
            return lOpt.FetchTargets(lIscsi);
        }
    }
}
