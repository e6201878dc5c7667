using System;
using System.Collections.Generic;
using System.Linq;

namespace VMInstantBoot
{
    /// <summary>
    /// What an InstantBooter command gives back: success, or the error to show; NotHandled where
    /// no command was asked for.
    /// </summary>
    public class CommandResult : IFailResult
    {
        public bool Success { get; set; }
        public bool NotHandled { get; set; }
        public string ErrorMsg { get; set; }

        public string Error => ErrorMsg;
    }

    /// <summary>
    /// The backups found: those whose files are all in place, and the others.
    /// </summary>
    public class ListBackupsResult : CommandResult
    {
        public List<ListBackupsItem> GoodBackups { get; set; }
        public List<ListBackupsItem> BadBackups { get; set; }

        public IEnumerable<ListBackupsItem> AllBackups => GoodBackups.Concat(BadBackups);
    }

    /// <summary>
    /// Instant boot disks made; MountedPath is where they are, through the mount of an encrypted backup.
    /// </summary>
    public class MakeBootResult : CommandResult
    {
        public string MountedPath { get; set; }
    }
}
