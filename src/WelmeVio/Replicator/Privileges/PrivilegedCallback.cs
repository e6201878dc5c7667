/*
 * Delegate type for callbacks that take a single untyped state object and return nothing.
 */
namespace WelmeVio.Replicator.Privileges
{
    public delegate void PrivilegedCallback(object state);
}
