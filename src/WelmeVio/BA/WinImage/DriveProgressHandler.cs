/*
 * Declares a callback signature that passes an integer progress value with a drive string.
 */
namespace WelmeVio.BA.WinImage {
  public delegate void ItemProgressHandler(string drive, int progress);
}
