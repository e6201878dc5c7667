/*
 * Network share destination with a UNC path and credentials. Clearing secrets removes the share
 * password first and then, through the base class, the encryption password.
 */
namespace WelmeVio.BA.WebAPI.Models.Destinations
{
    public class NAS : EncryptedBackupDestination
    {
        public string UncPath { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public override void Obfuscate()
        {
            Password = null;
            base.Obfuscate();
        }
    }
}
