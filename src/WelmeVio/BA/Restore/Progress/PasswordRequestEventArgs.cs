/*
 * Event data for a password request that holds a password and a response, both readable and
 * writable after construction through properties backed by plain fields.
 */
using WelmeVio.BA.Restore.Sources;
using System;

namespace WelmeVio.BA.Restore.Progress
{
    public class PasswordRequestEventArgs : EventArgs
    {
        public PasswordRequestEventArgs(string password, ResponseType response)
        {
            this.Password = password;
            this.Response = response;
        }
        public ResponseType Response { get => response; set => response = value; }
        ResponseType response;
        public string Password { get => password; set => password = value; }
        string password;
    }
}
