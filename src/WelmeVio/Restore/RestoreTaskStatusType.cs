/*
 * Task outcome levels, declared in rising order of severity, so later members have larger
 * underlying values.
 */
namespace WelmeVio.Restore
{
    public enum RestoreTaskStatusType
    {
        OK, MinorWarning, MajorWarning, Error
    }
}
