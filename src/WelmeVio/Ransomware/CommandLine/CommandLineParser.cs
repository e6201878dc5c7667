using CommandLine;
using CommandLine.Text;
using System;
using WelmeVio.Ransomware.OperatingSystem;
using System.Diagnostics.CodeAnalysis;

namespace WelmeVio.Ransomware.CommandLine
{
    public class CommandLineParser : ICommandLineParser
    {
        private readonly IEnvironmentWrapper environmentWrapper;

        public CommandLineParser(IEnvironmentWrapper environmentWrapper)
        {
            this.environmentWrapper = environmentWrapper;
        }

        public T ParseCommandLineParameters<T>(string[] args) where T : ICommandLineOptions, new()
        {
            // The default validator returns an empty string, so every successfully parsed option
            // set is accepted.
            return ParseCommandLineParameters<T>(args, options => string.Empty);
        }

        public T ParseCommandLineParameters<T>(string[] args, Func<T, string> customValidator)
            where T : ICommandLineOptions, new()
        {
            var result = Parser.Default.ParseArguments<T>(args);
            T options = default(T);
            // On parse errors the process is asked to exit with code 1. If Exit returns, options
            // stays default.
            result
                .WithParsed(o => { options = o; })
                .WithNotParsed(errors => environmentWrapper.Exit(1));

            // A null result means parsing failed, so custom validation is skipped.
            if (options == null)
            {
                return options;
            }

            var error = customValidator(options);
            if (!string.IsNullOrEmpty(error))
            {
                // Display the help docs
                Console.WriteLine(HelpText.AutoBuild(result, h => h, e => e));

                // Display any custom validation error
                Console.WriteLine($"Error - {error}");
                // Exit code 1 is used for a custom validation failure, the same as for a parse
                // error.
                environmentWrapper.Exit(1);
            }

            return options;
        }
    }
}
