/*
 * Windows impersonation levels, with values matching SECURITY_IMPERSONATION_LEVEL from Anonymous 0
 * to Delegation 3.
 */
namespace WelmeVio.Replicator.Privileges
{
    enum SecurityImpersonationLevel
    {
        Anonymous = 0,
        Identification = 1,
        Impersonation = 2,
        Delegation = 3,
    }
}
