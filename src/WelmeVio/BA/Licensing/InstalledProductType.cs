/*
 * Installed product kinds; Unknown is 0, so an unset value reads as Unknown.
 */
namespace WelmeVio.BA.Licensing {
  public enum InstalledProductType : int {
    Unknown = 0,
    PrineRex,
    MultiSiteManager,
    ER
	}
}
