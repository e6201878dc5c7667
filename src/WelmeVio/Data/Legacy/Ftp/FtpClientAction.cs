/*
 * Action codes, each a multiple of four so its two low bits stay zero. Where FtpClientState has a
 * member of the same name, its value is this code with low bits added; for example, LoggingIn 8
 * becomes 11.
 */
namespace WelmeVio.Data.Legacy.Ftp
{
   /// <summary>
   /// Specifies the action the FtpClient is currently executing.
   /// </summary>
   internal enum FtpClientAction
   {
      Idle = 0,
      Connecting = 4,
      LoggingIn = 8,
      ChangingUser = 12,
      ChangingCurrentFolder = 16,
      ChangingToParentFolder = 20,
      CreatingFolder = 24,
      DeletingFile = 28,
      DeletingFolder = 32,
      GettingCurrentFolder = 36,
      GettingFolderContents = 40,
      ReceivingFile = 44,
      ReceivingMultipleFiles = 48,
      RenamingFile = 52,
      SendingCustomCommand = 56,
      SendingFile = 60,
      SendingMultipleFiles = 64,
      Disconnecting = 68,
      Authenticating = 72
   }
}
