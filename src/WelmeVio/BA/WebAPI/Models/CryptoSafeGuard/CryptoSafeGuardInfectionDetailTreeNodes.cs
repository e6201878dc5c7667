
/*
 * Tree-level detail that counts the infected, visible and hidden files for a node.
 */
namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
    public class CryptoSafeGuardInfectionDetailTreeNodes : TreeNodeDetail
    {
        public int TotalInfectedFiles { get; set; }
        public int TotalVisibleFiles { get; set; }
        public int TotalHiddenFiles { get; set; }
    }
}
