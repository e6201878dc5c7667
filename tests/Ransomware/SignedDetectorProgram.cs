using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using Ninject;
using WelmeVio.BA.XmlSigning;
using WelmeVio.DependencyInjection;
using WelmeVio.Ransomware.Configuration;
using WelmeVio.Ransomware.Cryptography;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Reflection;

namespace WelmeVio.Tests.Ransomware
{
	/// <summary>
	/// The CryptoDetector's program folder in a directory of the test's: the shipped playlist, rule
	/// definition and system whitelist copied there. The product's signing key is not in the tree,
	/// so the files are signed here with a key of the test's own and only the signature check's key
	/// is the test's; the rest is the shared kernel's.
	/// </summary>
	public static class SignedDetectorProgram
	{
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

		/// <summary>The detector of the shared kernel, reading the signed files in programFolder.</summary>
		public static IRansomwareDetector Install(string programFolder)
		{
			string source = Path.Combine(Path.GetDirectoryName(typeof(SignedDetectorProgram).Assembly.Location), "..", "..", "..", "..", "src", "WelmeVio", "Ransomware");
			var key = new RSACryptoServiceProvider(1024);
			foreach (string file in new[] { "Playlists", "RuleDefinitions", "Whitelists" }.SelectMany(d => Directory.GetFiles(Path.Combine(source, d), "*.*", SearchOption.AllDirectories)).Where(f => !f.EndsWith(".cs")))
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
			return kernel.Get<IRansomwareDetector>();
		}
	}
}
