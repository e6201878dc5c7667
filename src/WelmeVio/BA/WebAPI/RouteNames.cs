/*
 * Route name constants holding plain names, not URL templates. Ten of the thirteen values equal
 * their identifiers. BackupJobPrototypeByIdRoute holds BackupJobPrototypeById, and
 * AllVolumesRouteName and AllDrivesRouteName drop the Name suffix, so route lookups must go by the
 * value, not the identifier.
 */
namespace WelmeVio.BA.WebAPI
{
  public static class RouteNames
  {
    public const string BackupJobByIdRoute = "BackupJobByIdRoute";
    public const string BackupJobPrototypeByIdRoute = "BackupJobPrototypeById";
    public const string AllVolumesRouteName = "AllVolumesRoute";
    public const string TreeNodesByPathRoute = "TreeNodesByPathRoute";
    public const string TreeNodesByCatalogueRoute = "TreeNodesByCatalogueRoute";
    public const string VssTreeNodesRoute = "VssTreeNodesRoute";
    public const string VssTreeNodesByCatalogueRoute = "VssTreeNodesByCatalogueRoute";
    public const string AllDrivesRouteName = "AllDrivesRoute";
    public const string VssRootTreeNodesByCatalogueRoute = "VssRootTreeNodesByCatalogueRoute";
    public const string BackupReportByKeyRoute = "BackupReportByKeyRoute";
    public const string RestoreReportByKeyRoute = "RestoreReportByKeyRoute";
    public const string DestinationCheckreportByKeyRoute = "DestinationCheckreportByKeyRoute";
    public const string CryptoSafeGuardInfectionFilesRoute = "CryptoSafeGuardInfectionFilesRoute";
  }
}
