using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ninject;
using WelmeVio.BA.XmlSigning;
using WelmeVio.DependencyInjection;
using WelmeVio.Ransomware.Configuration;
using WelmeVio.Ransomware.Cryptography;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.Reflection;
using WelmeVio.Ransomware.Whitelists;
using WelmeVio.Preferences;
using Xunit;

namespace WelmeVio.Tests.Ransomware
{
	/// <summary>
	/// The CryptoDetector's scan as its Program runs it: the detector from the shared kernel, the
	/// shipped playlist, rule definition and system whitelist read from the program's folder. The
	/// product's signing key is not in the tree, so the files are signed here with a key of the
	/// test's own and only the signature check's key is the test's; the rest is the kernel's.
	/// </summary>
	[Collection("Settings directory")]
	public class DetectorScanTests : IDisposable
	{
		private readonly string previousDataPath = BasicPreferences.DiagnosticsPath;
		private readonly string root = Path.Combine(Path.GetTempPath(), "csg-detector-" + Path.GetRandomFileName());
		private readonly IRansomwareDetector detector;

		private class ProgramFolder : IAssemblyWrapper
		{
			private readonly AssemblyWrapper assemblyWrapper = new AssemblyWrapper();

			public ProgramFolder(string baseDirectory)
			{
				BaseDirectory = baseDirectory;
			}

			public string BaseDirectory { get; }

			public System.Reflection.Assembly GetExecutingAssembly()
			{
				return assemblyWrapper.GetExecutingAssembly();
			}

			public System.Reflection.Assembly GetEntryAssembly()
			{
				return assemblyWrapper.GetEntryAssembly();
			}
		}

		private class TestKeyValidator : IXmlSignatureValidator
		{
			private readonly RSACryptoServiceProvider key;

			public TestKeyValidator(RSACryptoServiceProvider key)
			{
				this.key = key;
			}

			public bool ValidateXmlSignature(XmlDocument document)
			{
				return new XmlFileSigner().CheckSignature(document, key);
			}
		}

		public DetectorScanTests()
		{
			string programFolder = Path.Combine(root, "program");
			string source = Path.Combine(Path.GetDirectoryName(typeof(DetectorScanTests).Assembly.Location), "..", "..", "..", "..", "020_WelmeVioRansomware");
			var key = new RSACryptoServiceProvider(1024);
			foreach (string file in Directory.GetFiles(source, "*.*", SearchOption.AllDirectories).Where(f => !f.Contains(Path.DirectorySeparatorChar + "src" + Path.DirectorySeparatorChar)))
			{
				string copy = Path.Combine(programFolder, file.Substring(source.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
				if (copy.EndsWith(".xml"))
				{
					new XmlFileSigner().SignXmlFile(copy, key);
				}
			}

			IKernel kernel = NinjectKernel.Instance;
			kernel.Rebind<IAssemblyWrapper>().ToMethod(c => new ProgramFolder(programFolder));
			kernel.Rebind<IXmlSignatureValidator>().ToMethod(c => new TestKeyValidator(key));
			kernel.Rebind<IConfigurationProvider>().To<ConfigurationProvider>().InSingletonScope();
			detector = kernel.Get<IRansomwareDetector>();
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
