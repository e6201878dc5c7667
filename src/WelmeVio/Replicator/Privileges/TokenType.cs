/*
 * Token kinds, numbered from 1, so a default value of 0 matches no member.
 */
namespace WelmeVio.Replicator.Privileges
{
    enum TokenType
    {
        Primary = 1,
        Impersonation = 2
    }
}
