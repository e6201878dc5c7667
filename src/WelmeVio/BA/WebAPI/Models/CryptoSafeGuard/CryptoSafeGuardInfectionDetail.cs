
namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
    /// <summary>
    /// Per-node infection detail in the scan result tree.
    /// </summary>
    public class CryptoSafeGuardInfectionDetail : TreeNodeDetail
    {
        /// <summary>
        /// null if this directory is a file node
        /// </summary>
        public int? TotalInfectedFileDescendents { get; set; }
    }
}
