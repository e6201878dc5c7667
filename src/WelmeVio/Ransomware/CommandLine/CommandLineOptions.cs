using CommandLine;

namespace WelmeVio.Ransomware.CommandLine
{
    /// <summary>
    /// Common base for all option sets that the parser can build.
    /// </summary>
    public abstract class CommandLineOptions : ICommandLineOptions
    {
        protected CommandLineOptions()
        {
        }
    }
}
