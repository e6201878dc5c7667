/*
 * Query options for the infection-file tree: whether a whitelist applies, and the cap on files
 * listed per folder.
 */
namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    public class CryptoSafeGuardInfectionFilesQueryParameters
    {
        public bool ApplyWhitelist { get; set; }
        public int MaxFilesPerFolder { get; set; }
    }
}
