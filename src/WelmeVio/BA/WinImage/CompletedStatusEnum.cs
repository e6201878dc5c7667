namespace WelmeVio.BA.WinImage {
  /// <summary>
  /// How a stage, drive or virtual machine of an image backup ended.
  /// </summary>
  public enum CompletedStatusEnum {
    Success,
    Error,
    Cancelled
  }
}
