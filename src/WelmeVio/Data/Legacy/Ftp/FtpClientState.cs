/*
 * The two low bits match Connected (1) and Busy (2). The other states add a multiple of four above
 * them, so most equal that multiple plus 3, while Connecting is 4 | 2 = 6 and lacks the Connected
 * bit.
 */
namespace WelmeVio.Data.Legacy.Ftp
{
   public enum FtpClientState
   {
      NotConnected = 0,

      Busy = 2,

      GettingExtendedFeatures = 79,

      ChangingTransferMode = 83,

      Connecting = 6,
      Connected = 1,
      Authenticating = 75,
      LoggingIn = 11,
      ChangingUser = 15,
      ChangingCurrentFolder = 19,
      ChangingToParentFolder = 23,
      CreatingFolder = 27,
      DeletingFile = 31,
      DeletingFolder = 35,
      GettingCurrentFolder = 39,
      GettingFolderContents = 43,
      ReceivingFile = 47,
      ReceivingMultipleFiles = 51,
      RenamingFile = 55,
      SendingCustomCommand = 59,
      SendingFile = 63,
      SendingMultipleFiles = 67,
      Disconnecting = 71
   }
}
