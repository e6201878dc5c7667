/*
 * Defines the detector's command-line options, which the CommandLine library fills from attribute
 * metadata, and converts them implicitly into the RansomwareDetectorOptions that the detector
 * consumes. Program checks that at least one input source (paths, nopaths or rescan) is given. It
 * reads Verbose and MaxFiles only for display, so the conversion drops them, and it drops NoPaths
 * too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandLine;
using WelmeVio.Ransomware.CommandLine;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Detectors;

namespace WelmeVio.Ransomware.CryptoDetector.Application
{
	public class CryptoDetectorCommandLineOptions : CommandLineOptions
	{
		[Option('l', "playlist", Default = "Default", HelpText = "Name of playlist containing rules to run (without XML extension).  This must exist as an XML file in the 'Playlists' subdirectory.")]
		public string Playlist { get; set; }

		/// <summary>
		/// Separator '|' splits one argument value into several entries, so "A|B" yields two paths.
		/// When the option is absent, the property is null rather than empty.
		/// </summary>
		[Option('p', "paths", SetName = "Input", Separator = '|', HelpText = "Required (Mutually exclusive with -r/--rescan and -n/--nopaths). List of paths to process in file-based rules.  Multiple paths should be separated by a | character, with no spaces in between.  Backslash characters must be escaped.  e.g. --paths \"C:\\\\Path1|C:\\\\Path2\". ")]
		public IEnumerable<string> Paths { get; set; }

		[Option('n', "nopaths", SetName = "Input", HelpText = "Required (Mutually exclusive with -p/--paths and -r/--rescan). Do not traverse file system prior to running rules.  Should only be used if all rules being run do not require file system traversal (e.g. Honeypot).")]
		public bool NoPaths { get; set; }

		[Option('r', "rescan", SetName = "Input", HelpText = "Required (Mutually exclusive with -p/--paths and -n/--nopaths).  Rescan suspicious files found by the last run of each job.")]
		public bool Rescan { get; set; }

		/// <summary>
		/// Left null when not supplied. It is passed through to the detector unchanged.
		/// </summary>
		[Option('j', "job", Required = false, HelpText = "PrineRex job ID to validate in job-based rules.  If not specified, all jobs in PrineRex will be validated.")]
		public int? JobId { get; set; }

		[Option('s', "since", Required = false, HelpText = "Only scan files modified since this date, ISO 8601 format: e.g. YYYY-MM-DD or YYYY-MM-DDTHH:MM:SS")]
		public DateTime? ModifiedSince { get; set;}

		[Option('v', "verbose", Required = false, HelpText = "Output verbose detection results.")]
		public bool Verbose { get; set; }

		[Option('m', "maxfiles", Default = 5, HelpText = "Maximum input/output files displayed per rule (only applicable for verbose output).")]
		public int MaxFiles { get; set; }

		[Option('o', "output", Required = false, HelpText = "XML file path for saving results.")]
		public string OutputXmlFile { get; set; }

		[Option('g', "guid", Required = false, HelpText = "GUID used for synchronisation of VM guest scans.")]
		public string SynchronisationGuid {get; set;}

		/// <summary>
		/// The implicit conversion lets Program hand these options straight to DetectRansomware
		/// without an explicit mapping call. The detector options receive no verbosity, file limit
		/// or nopaths flag, and the sequence number is always null here.
		/// </summary>
		public static implicit operator RansomwareDetectorOptions(CryptoDetectorCommandLineOptions options)
		{
			// A null Paths, as with --nopaths or --rescan alone, becomes an empty list, so the
			// detector always receives a list. Each raw string is wrapped in a
			// RansomwareDetectorPath.
			var detectorPaths = options.Paths?.Select(p => new RansomwareDetectorPath(p)).ToList() ?? new List<RansomwareDetectorPath>();
			var ransomwareDetectorOptions = new RansomwareDetectorOptions(
				playlist:options.Playlist,
				paths:detectorPaths,
				rescan:options.Rescan, 
				jobId:options.JobId, 
				sequenceNumber:null,
				modifiedSince:options.ModifiedSince,
				outputXmlFile:options.OutputXmlFile,
				synchronisationGuid:options.SynchronisationGuid);
			return ransomwareDetectorOptions;
		}
	}
}
