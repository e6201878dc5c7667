/*
 * Declares the handler signature for events that carry SQL message arguments.
 */
namespace WelmeVio.DB
{
    public delegate void SqlMessageEventHandler(object sender, SqlMessageEventArgs args);
}
