/*
 * Internal delegate signature for handlers receiving ChangingFolderEventArgs.
 */
namespace WelmeVio.Data.Legacy.Ftp.Engine
{
   internal delegate void ChangingFolderEventHandler( object sender, ChangingFolderEventArgs e );
}
