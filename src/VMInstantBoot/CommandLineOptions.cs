using CommandLine;

namespace VMInstantBoot
{
    /// <summary>
    /// VMInstantBoot's switches: one command (-l, -m, -p, -r or -M) and what it needs (the backup's
    /// catalogue id, the InstantBoot data folder, the password of an encrypted backup).
    /// </summary>
    public class CommandLineOptions
    {
        [Option('l', "list", HelpText = "List the backups under the PrineRexBackups folder that VM Instant Boot can use.")]
        public bool ToList { get; set; }

        [Option('b', "bmr", HelpText = "With -l: list only the backups that hold a bare metal backup.")]
        public bool BMROnly { get; set; }

        [Option('m', "makeboot", HelpText = "Make the instant boot disks of the backup given by -i.")]
        public bool ToMakeBoot { get; set; }

        [Option('p', "parents", HelpText = "List the parent disk of each instant boot disk.")]
        public bool ToListParents { get; set; }

        [Option('r', "reparent", HelpText = "Link the instant boot disks of the backup given by -i to its backup files again.")]
        public bool ToReparent { get; set; }

        [Option('M', "mount", HelpText = "Mount the encrypted backup given by -i (with -w) and keep it mounted.")]
        public bool ToMount { get; set; }

        [Option('i', "id", HelpText = "The backup's catalogue id, as -l lists it.")]
        public string ListId { get; set; }

        [Option('f', "folder", HelpText = "The InstantBoot data folder.")]
        public string InstantBoot { get; set; }

        [Option('w', "password", HelpText = "The encryption password of an encrypted backup.")]
        public string Password { get; set; }

        [Option('v', "verbose", HelpText = "Print more of what is done.")]
        public bool Verbose { get; set; }

        [Option('k', "keeprunning", HelpText = "Keep running (and encrypted backups mounted) until Q is pressed.")]
        public bool KeepRunning { get; set; }
    }
}
