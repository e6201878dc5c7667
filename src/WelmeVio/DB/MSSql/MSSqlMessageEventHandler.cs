/*
 * Declares the handler signature used by the SqlMessage event on IMSSql.
 */
namespace WelmeVio.DB.MSSql
{
    public delegate void MSSqlMessageEventHandler(object sender, MSSqlMessageEventArgs e);
}
