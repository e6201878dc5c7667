/*
 * Pairs a catalogue id with an encryption password for it.
 */
namespace WelmeVio.BA.WebAPI.Models
{
    public class CatalogueCredentials
    {
        public string CatalogueId { get; set; }
        public string EncryptionPassword { get; set; }
    }
}
