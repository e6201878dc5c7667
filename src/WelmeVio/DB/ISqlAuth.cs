/*
 * Builds a connection string for a server, with a master-database flag and timeout.
 */
namespace WelmeVio.DB
{
    public interface ISqlAuth
    {
        string GetConnectionString(string server, bool useMaster, int timeout);
    }
}
