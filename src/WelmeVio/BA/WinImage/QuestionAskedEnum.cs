namespace WelmeVio.BA.WinImage {
  /// <summary>
  /// The kinds of question the backup tool asks while it writes to removable media.
  /// </summary>
  public enum QuestionAskedEnum {
    Unknown,
    PromptInsertMedia,
    PromptDriveEmpty,
    PromptFormat,
    PromptFormatFailed,
    PromptMediaCannotBeFormattedPartOfSet,
    PromptEndBackup
  }
}
