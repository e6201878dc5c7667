/*
 * Console entry point that connects to the BA daemon as a remoting client, parses and validates
 * the arguments, and runs a timed detection. It then prints the result either in verbose form, by
 * rule group and level, or as a summary of suspicious files. The detector, parser and logger are
 * resolved from the Ninject kernel into static fields when the type initialises, before Main runs.
 * Any exception raised after the daemon setup is logged in full, and the console shows only its
 * innermost message.
 */
using System;
using System.Linq;
using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.DependencyInjection;
using WelmeVio.Ransomware.CommandLine;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.Rules.Common;
using Ninject;

namespace WelmeVio.Ransomware.CryptoDetector.Application
{
	public class Program
	{
		private static readonly IRansomwareDetector RansomwareDetector = NinjectKernel.Instance.Get<IRansomwareDetector>();
		private static readonly ICommandLineParser CommandLineParser = NinjectKernel.Instance.Get<ICommandLineParser>();
		private static readonly ILoggingFacade LoggingFacade = NinjectKernel.Instance.Get<ILoggingFacade>();

		public static void Main(string[] args)
		{
			// The job-based rules and a rescan read the jobs from the service's BA daemon.
			BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			FlexibleBADaemonProxy.SetInstance(new BADaemonCommandInvoker(new WelmeVio.Commands.Remoting.IpcConnectionSpecification()), false);
			try
			{
				// ValidateOptions is passed as a callback that returns an empty string for valid
				// options and an error text otherwise. The result is converted implicitly to
				// RansomwareDetectorOptions at the DetectRansomware call.
				var options = CommandLineParser.ParseCommandLineParameters<CryptoDetectorCommandLineOptions>(args, ValidateOptions);

				// The timing covers only the detection itself, not parsing or printing results.
				var stopwatch = new System.Diagnostics.Stopwatch();
				stopwatch.Start();
				IOverallResult result = RansomwareDetector.DetectRansomware(options);
				TimeSpan duration = stopwatch.Elapsed;

				DisplayResults(result, options);
				Console.WriteLine($"\nTotal scan time: {duration}");
			}
			catch (Exception ex)
			{
				LoggingFacade.Log($"Unexpected exception when running ransomware detector - {ex}");
				// GetBaseException yields the innermost exception, so the user sees its root
				// message while the log keeps the full chain.
				Console.WriteLine($"An error occurred while running the ransomware detector: '{ex.GetBaseException().Message}'");
			}
		}

		/// <summary>
		/// Checks run in order and the first failure's message is returned. The extension test
		/// lowercases, so "out.XML" passes, while "out" has an empty extension and fails.
		/// </summary>
		private static string ValidateOptions(CryptoDetectorCommandLineOptions options)
		{
			var xmlOutputPath = options.OutputXmlFile;
			if (xmlOutputPath != null && System.IO.Path.GetExtension(xmlOutputPath).ToLower() != ".xml")
			{
				return "File path supplied via -o/--output argument must be an XML file.";
			}

			// An empty but non-null Paths counts as missing, just like null.
			if ((options.Paths == null || !options.Paths.Any()) && !options.NoPaths && !options.Rescan)
			{
				return "At least one of the following arguments must be specified:\n-p/--paths\n-n/--nopaths\n-r/--rescan";
			}

			return string.Empty;
		}

		private static void DisplayResults(IOverallResult result, CryptoDetectorCommandLineOptions options)
		{
			if (options.Verbose)
			{
				DisplayVerboseResults(result, options.MaxFiles);
			}
			else
			{
				DisplaySummaryResults(result);
			}
		}

		private static void DisplayVerboseResults(IOverallResult result, int maxFiles)
		{
			DisplayOverallThreatRating(result);
			DisplayMessages(result);
			int counter = 1;
			foreach (var groupResult in result.RuleGroupResults)
			{
				Console.WriteLine($"\nRule group #{counter}");
				// Rule results are grouped by RuleLevel and printed in ascending level order, so
				// results at levels 2, 1, 2 print as level 1, then level 2 with both rules.
				groupResult.RuleResults.GroupBy(r => r.RuleLevel).OrderBy(r => r.Key).ToList().ForEach(results =>
				{
					DisplayVerboseResultsForLevel(results, maxFiles);
				});
				counter++;
			}
		}

		private static void DisplayVerboseResultsForLevel(IGrouping<int, IRuleResult> ruleResults, int maxFiles)
		{
			Console.WriteLine($"\n  => Level {ruleResults.Key}");
			foreach (var ruleResult in ruleResults)
			{
				var resultText = $"\n    => Rule {ruleResult.RuleType}";
				if (ruleResult.RuleCommand != RuleCommand.None)
				{
					resultText += $" [{ruleResult.RuleCommand}]";
				}

				Console.WriteLine(resultText);
				Console.WriteLine($"      => Input file count: {ruleResult.InputFiles.Count}");
				DisplayVerboseResultsForFiles(ruleResult.InputFiles, maxFiles);
				Console.WriteLine($"      => Output file count: {ruleResult.SuspiciousFiles.Count}");
				DisplayVerboseResultsForFiles(ruleResult.SuspiciousFiles, maxFiles);
				string intermediate = ruleResult.IsFinalLevel ? "final" : "intermediate";
				Console.WriteLine($"      => Rating ({intermediate}): {ruleResult.ThreatRating}");
			}
		}

		/// <summary>
		/// Prints up to maxFiles names followed by a truncation note. With maxFiles 5 and 7 files,
		/// the counter reaches 6 after the fifth name, 7 - 6 + 1 gives "2 left", and the loop
		/// stops. With exactly 5 files the remainder is 0 and no note is printed. A maxFiles of 0
		/// or 1 still prints one name.
		/// </summary>
		private static void DisplayVerboseResultsForFiles(System.Collections.Generic.List<Common.FileSystem.IFileInfoAdapter> files, int maxFiles)
		{
			int counter = 1;
			foreach (var file in files)
			{
				Console.WriteLine($"        {file.FullName}");
				counter++;
				if (counter > maxFiles)
				{
					var remainingFiles = files.Count - counter + 1;
					if (remainingFiles <= 0)
					{
						break;
					}
			
					Console.WriteLine($"        <truncated, {remainingFiles} left>");
					break;
				}
			}
		}

		private static void DisplaySummaryResults(IOverallResult result)
		{
			DisplayOverallThreatRating(result);
			DisplayMessages(result);
			DisplaySummaryResultsForFiles(result);
		}

		/// <summary>
		/// Unlike the verbose view, every suspicious file is listed without truncation, tagged with
		/// the rule type it was keyed under.
		/// </summary>
		private static void DisplaySummaryResultsForFiles(IOverallResult result)
		{
			foreach (var resultFileKvp in result.SuspiciousFiles)
			{
				RuleType ruleType = resultFileKvp.Key;
				foreach (var file in resultFileKvp.Value)
				{
					Console.WriteLine($"[FILE, {ruleType}] {file.FullName}");
				}
			}
		}

		/// <summary>
		/// All warnings are printed before any errors, each line prefixed with the rule type the
		/// message belongs to.
		/// </summary>
		private static void DisplayMessages(IOverallResult result)
		{
			foreach (var warning in result.WarningMessages)
			{
				RuleType ruleType = warning.Key;
				foreach (var message in warning.Value)
				{
					Console.WriteLine($"[WARN, {ruleType}] {message}");
				}
			}
			foreach (var error in result.ErrorMessages)
			{
				RuleType ruleType = error.Key;
				foreach (var message in error.Value)
				{
					Console.WriteLine($"[ERR, {ruleType}] {message}");
				}
			}
		}

		private static void DisplayOverallThreatRating(IOverallResult result)
		{
			Console.WriteLine($"*** Threat rating - {result.OverallThreatRating} ***");
		}
	}
}
