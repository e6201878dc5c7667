using System.IO;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.Config;
using WelmeVio.TrueCrypt;

namespace WelmeVio.BA.SupportedApplications.TrueCrypt
{
    /// <summary>
    /// Downloads the TrueCrypt-compatible encryption software and installs it by copying the
    /// extracted package into the folder the TrueCrypt wrapper runs it from (its Options'
    /// install path). The download addresses are registry values (TrueCryptDownloadQueryUrl,
    /// TrueCryptDownloadUrl); with neither set there is nothing to download.
    /// </summary>
    public class TrueCryptInstaller : DownloadInstaller
    {
        public override string DownloadQueryUrl
        {
            get { return ConfigHelper.RegistryOnly.GetProperty(string.Empty, "TrueCryptDownloadQueryUrl", string.Empty); }
        }

        public override string DefaultDownloadUrl
        {
            get { return ConfigHelper.RegistryOnly.GetProperty(string.Empty, "TrueCryptDownloadUrl", string.Empty); }
        }

        public override string EULAPackageFileName
        {
            get { return "License.txt"; }
        }

        public override bool ExtractFolders
        {
            get { return true; }
        }

        /// <summary>
        /// Whether the wrapper finds TrueCrypt's executable.
        /// </summary>
        public override bool IsInstalled
        {
            get { return File.Exists(new Options().TrueCryptExePath.LogicalPath); }
        }

        /// <summary>
        /// Removes the install folder and what is in it.
        /// </summary>
        protected override void Step0_Uninstall()
        {
            string installPath = new Options().TrueCryptInstallPath.LogicalPath;
            if (Directory.Exists(installPath))
                Directory.Delete(installPath, true);
        }

        /// <summary>
        /// Copies the extracted package's files, folders included, into the install folder.
        /// </summary>
        protected override bool Step5_Install(string packagePath)
        {
            string installPath = new Options().TrueCryptInstallPath.LogicalPath;
            foreach (string file in Directory.GetFiles(packagePath, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(installPath, file.Substring(packagePath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            return IsInstalled;
        }
    }
}
