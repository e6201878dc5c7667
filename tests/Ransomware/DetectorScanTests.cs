using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Ninject;
using WelmeVio.DependencyInjection;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.Whitelists;
using WelmeVio.Preferences;
using Xunit;

namespace WelmeVio.Tests.Ransomware
{
	/// <summary>
	/// The CryptoDetector's scan as its Program runs it: the detector from the shared kernel, the
	/// shipped playlist, rule definition and system whitelist read from the program's folder
	/// (<see cref="SignedDetectorProgram"/>).
	/// </summary>
	[Collection("Settings directory")]
	public class DetectorScanTests : IDisposable
	{
		private readonly string previousDataPath = BasicPreferences.DiagnosticsPath;
		private readonly string root = Path.Combine(Path.GetTempPath(), "csg-detector-" + Path.GetRandomFileName());
		private readonly IRansomwareDetector detector;

		public DetectorScanTests()
		{
			detector = SignedDetectorProgram.Install(Path.Combine(root, "program"));
		}

		public void Dispose()
		{
			BasicPreferences.DiagnosticsPath = previousDataPath;
			Directory.Delete(root, true);
		}

		[Fact]
		public void ScanReportsTheEncryptedFilesAndWritesTheXmlResult()
		{
			string folder = Path.Combine(root, "documents");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "minutes.txt"), string.Concat(Enumerable.Repeat("The backup ran last night and every file was copied. ", 300)), Encoding.ASCII);
			File.WriteAllText(Path.Combine(folder, "budget.csv"), string.Concat(Enumerable.Range(1, 2000).Select(i => i + ";" + (i * 7 % 13) + "\r\n")), Encoding.ASCII);
			string encrypted = Path.Combine(folder, "photo.jpg.locked");
			var bytes = new byte[64 * 1024];
			new Random(29).NextBytes(bytes);
			File.WriteAllBytes(encrypted, bytes);
			string xmlFile = Path.Combine(root, "results", "scan.xml");

			var result = detector.DetectRansomware(new RansomwareDetectorOptions("Default", new[] { folder }.ToList(), false, null, null, null, xmlFile));

			Assert.Equal(new[] { encrypted }, result.SuspiciousFiles.SelectMany(f => f.Value).Select(f => f.FullName).Distinct());
			Assert.Equal(3, result.Header.NumberOfInputFiles);
			XElement saved = XDocument.Load(xmlFile).Root;
			Assert.Equal(result.OverallThreatRating.ToString(), saved.Element("OverallThreatRating").Value);
			Assert.Contains(saved.Descendants("ScannerPath"), e => e.Value == encrypted);
		}

		[Fact]
		public void UserWhitelistSavedForTheScanKeepsItsFilesOut()
		{
			BasicPreferences.DiagnosticsPath = Path.Combine(root, "data");
			string folder = Path.Combine(root, "share");
			Directory.CreateDirectory(Path.Combine(folder, "keys"));
			var bytes = new byte[16 * 1024];
			new Random(46).NextBytes(bytes);
			string encrypted = Path.Combine(folder, "budget.xlsx.crypt");
			foreach (string file in new[] { encrypted, Path.Combine(folder, "keys", "server.pfx"), Path.Combine(folder, "random.seed") })
			{
				File.WriteAllBytes(file, bytes);
			}
			var whitelist = new Whitelist();
			whitelist.Directories.Add(Path.Combine(folder, "keys"));
			whitelist.FileNames.Add("random.seed");
			NinjectKernel.Instance.Get<IWhitelistSaver>().SaveWhitelist(whitelist);

			var result = detector.DetectRansomware(new RansomwareDetectorOptions("Default", new[] { folder }.ToList(), false, null, null, null, null));

			Assert.Equal(new[] { encrypted }, result.SuspiciousFiles.SelectMany(f => f.Value).Select(f => f.FullName));
		}

		[Fact]
		public void FilesThatFailTheirChecksStopTheScan()
		{
			// An output file that isn't XML is refused before anything is read.
			Assert.Throws<ArgumentException>(() => detector.DetectRansomware(new RansomwareDetectorOptions("Default", new[] { root }.ToList(), false, null, null, null, Path.Combine(root, "scan.txt"))));

			// A playlist changed after it was signed fails its signature.
			string playlist = Path.Combine(root, "program", "Playlists", "Default.xml");
			File.WriteAllText(playlist, File.ReadAllText(playlist).Replace("<Rules>", "<Rules><Rule>FileEntropy</Rule>"));
			var error = Assert.Throws<InvalidDataException>(() => detector.DetectRansomware(new RansomwareDetectorOptions("Default", new[] { root }.ToList(), false, null, null, null, null)));
			Assert.Contains("Signature validation has failed", error.Message);
		}
	}
}
