using System;

namespace WelmeVio.Logging
{
    /// <summary>
    /// A screen or wizard whose use is logged: its title and how long it has been in use.
    /// </summary>
    public interface ILogUsage
    {
        string UsageTitle { get; }
        TimeSpan UsageTimeElapsed { get; }
    }

    /// <summary>
    /// A usage-logged screen that counts its visits.
    /// </summary>
    public interface ILogUsageVisits : ILogUsage
    {
        int Visits { get; }
    }

    /// <summary>
    /// A usage-logged wizard page that also knows its step in the wizard.
    /// </summary>
    public interface ILogUsageProgressiveVisits : ILogUsageVisits
    {
        int Step { get; }
    }

    /// <summary>
    /// The area a usage event belongs to; logged by name.
    /// </summary>
    public enum UsageCategory
    {
        Session,
        UI,
        Configuration,
        NewJobWizard,
        NewJobPage,
        WelcomeWizard,
        WFHQuickJobWizard
    }

    public enum SessionAction
    {
        Begin,
        End
    }

    /// <summary>
    /// How the program's session was started; nothing names a value yet.
    /// </summary>
    public enum SessionLaunchMethod
    {
    }

    /// <summary>
    /// How the program's session ended; nothing names a value yet.
    /// </summary>
    public enum SessionEnded
    {
    }

    public enum UIAction
    {
        Click
    }

    public enum UIPageAction
    {
        Visit,
        Leave,
        Event
    }

    public enum ConfigurationAction
    {
        Begin,
        End
    }

    public enum NewJobAction
    {
        Shown,
        Creating,
        Save,
        Cancel
    }

    public enum WelcomeWizardAction
    {
        Shown,
        Creating,
        Save,
        Cancel
    }

    public enum WFHQuickJobWizardAction
    {
        Shown,
        Creating,
        Save,
        Cancel
    }
}
