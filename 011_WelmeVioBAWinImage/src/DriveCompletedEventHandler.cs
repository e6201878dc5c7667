namespace WelmeVio.BA.WinImage {
  /// <summary>
  /// Reports how work on one drive ended, as a CompletedStatusEnum value.
  /// </summary>
  public delegate void DriveCompletedEventHandler(string drive, CompletedStatusEnum status);
}
