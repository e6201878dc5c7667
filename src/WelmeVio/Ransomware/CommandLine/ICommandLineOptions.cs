namespace WelmeVio.Ransomware.CommandLine
{
    /// <summary>
    /// Marks a set of options that the <see cref="ICommandLineParser"/> can build.
    /// </summary>
    public interface ICommandLineOptions
    {
    }
}
