namespace WelmeVio.Data.Ftp.Engine
{
   /// <summary>
   /// Internal interface. Both methods return the command objects the engine sends.
   /// </summary>
   internal interface IProvideFtpCommands
   {
      TypeFtpCommand GetTypeCommand( bool forceAscii );
      DataFtpCommand GetDataCommand();
   }
}
