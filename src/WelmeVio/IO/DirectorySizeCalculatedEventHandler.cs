/*
 * Standard sender-plus-arguments handler carrying DirectorySizeCalculatedEventArgs.
 */
namespace WelmeVio.IO
{
    public delegate void DirectorySizeCalculatedEventHandler(object sender, DirectorySizeCalculatedEventArgs args);
}
