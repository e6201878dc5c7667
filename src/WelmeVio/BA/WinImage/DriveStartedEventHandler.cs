/*
 * Declares a callback signature whose only argument is a drive string.
 */
namespace WelmeVio.BA.WinImage {
  public delegate void ItemStartedEventHandler(string drive);
}
