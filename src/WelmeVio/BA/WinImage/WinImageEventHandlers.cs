namespace WelmeVio.BA.WinImage {
  /// <summary>
  /// Signals that a stage of the image backup (preparing, VSS, system state) has started.
  /// </summary>
  public delegate void StartedEventHandler();

  /// <summary>
  /// Reports how a stage of the image backup ended.
  /// </summary>
  public delegate void CompletedEventHandler(CompletedStatusEnum status);

  /// <summary>
  /// Hands on the image backup's progress each time its log changes.
  /// </summary>
  public delegate void ProgressAvailableEventHandler(WinImageProgress progress);

  /// <summary>
  /// Reports a question the backup tool asked, with the question's text.
  /// </summary>
  public delegate void QuestionAskedHandler(QuestionAskedEnum questionType, string question);

}
