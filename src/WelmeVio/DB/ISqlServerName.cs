/*
 * Contract for a server's name, whether it is local, and name matching.
 */
namespace WelmeVio.DB
{
    public interface ISqlServerName
    {
        string Name { get; }

        bool IsLocal { get; }

        bool Matches(string name);
    }
}
