namespace WelmeVio.BA.WinImage {
  /// <summary>
  /// Raised when a GetRequiredVolumes request has completed.
  /// </summary>
  public delegate void GetRequiredVolumesEventHandler(object sender, GetRequiredVolumesCompleteEventArgs e);
}
