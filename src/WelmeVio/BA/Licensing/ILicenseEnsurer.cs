/*
 * Checks BACapabilities flags against the license, given an owner window, returning bool.
 */
using System.Windows.Forms;

namespace WelmeVio.BA.Licensing {
  public interface ILicenseEnsurer {
    bool EnsureLicensedWithUI(BACapabilities requiredCapabilities, IWin32Window owner);
  }
}
