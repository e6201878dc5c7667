namespace WelmeVio.Logging
{
    /// <summary>
    /// An object that logs under its own category; EventLog takes the category from it.
    /// </summary>
    public interface ILoggable
    {
        ILogCategory LogCategory { get; }
    }
}
