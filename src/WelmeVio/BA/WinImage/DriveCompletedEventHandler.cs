/*
 * Declares a callback signature taking a drive string and a completion status value.
 */
namespace WelmeVio.BA.WinImage {
  public delegate void ItemCompletedEventHandler(string drive, CompletedStatusEnum status);
}
