/*
 * Two single-bit display flags; None (0) means neither is set.
 */
namespace WelmeVio.BA.Licensing {
  public enum LicenseDisplayFlag {
    None = 0x00000000,
    ChargedWithMBCMonthly = 0x00000001,
    FreeOnClassic = 0x00000002
  }
}
