/*
 * Reports install state; CanBeInstalled returns its reason through the out message.
 */
namespace WelmeVio.BA.Windows.Forms {
  public interface IInstaller {
    bool IsInstalled {
      get;
    }

    bool CanBeInstalled(out string errorMessage);
  }
}
