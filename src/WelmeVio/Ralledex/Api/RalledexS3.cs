/*
 * Options for a synchronise call. S3Info is nullable, so S3 endpoint, name and credentials can be
 * left unset.
 */
namespace WelmeVio.Ralledex.Api
{
    public struct S3Info
    {
        public string S3Endpoint { get; set; }
        public string S3Name { get; set; }
        public string S3Credentials { get; set; }
    }

    public struct SyncInfo
    {
        public bool Create { get; set; }
        public S3Info? S3Info { get; set; }
    }
}
