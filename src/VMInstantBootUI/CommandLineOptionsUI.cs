/*
 * Defines the optional -b or --backups switch that supplies a backups folder path.
 */
using CommandLine;

namespace VMInstantBootUI
{
    public class CommandLineOptionsUI
    {
        [Option('b', "backups", Required = false, HelpText = 
            "Provide the PrineRexBackups folder or any folder beneath it.")]
        public string BackupsFolder { get; set; }
    }
}
