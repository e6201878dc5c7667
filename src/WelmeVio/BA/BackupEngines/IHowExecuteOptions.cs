/*
 * Three read-only flags: hidden execution, elevated rights, and full user environment.
 */
namespace WelmeVio.BA.BackupEngines
{
    public interface IHowExecuteOptions
    {
        bool IsExecuteHidden { get; }
        bool IsElevatedRightsRequired { get; }
        bool IsFullUserEnvironmentRequired { get; } 
    }
}
