/*
 * Result codes for a backup presence check, numbered like HTTP status codes.
 */
namespace WelmeVio.FileCatalogue
{
    public enum BackupPresenceCheckCode
    {
        OK = 200,
        LocationNotPresentOrInaccessible = 401,
        BackupNotFound = 404,
        Failed = 500
    }
}
