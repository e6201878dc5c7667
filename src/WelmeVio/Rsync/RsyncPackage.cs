using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace WelmeVio.Rsync
{
	/// <summary>
	/// The Cygwin tools rsync runs with (rsync, ssh, ssh-keygen, kill, rsyncrypto, gzip), shipped
	/// in the program folder under Cygwin\&lt;version&gt;\bin, one folder a build. A version whose
	/// folder is missing runs the tools of the same name found on the PATH. The tool paths can be
	/// read only once a version has been requested.
	/// </summary>
	[Serializable]
	public class RsyncPackage
	{
		public enum AvailableVersions
		{
			[Description("Cygwin 1.5")]
			Cygwin1_5,
			[Description("Cygwin 1.7, fast bitmask")]
			Fast_Bitmask,
			[Description("Most recently built (recommended for bare metal backup)")]
			MostRecentlyBuilt_RecommendedForBareMetalBackup_2018,
			/// <summary>
			/// The newest build present in the program folder.
			/// </summary>
			[Description("Newest")]
			Newest,
		}

		static readonly AvailableVersions[] builds = new AvailableVersions[]
		{
			AvailableVersions.Cygwin1_5,
			AvailableVersions.Fast_Bitmask,
			AvailableVersions.MostRecentlyBuilt_RecommendedForBareMetalBackup_2018,
		};

		const AvailableVersions defaultVersion = AvailableVersions.Newest;

		string binDirectory;
		bool requested;

		static string PackageRoot
		{
			get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cygwin"); }
		}

		static string versionDirectory(AvailableVersions version)
		{
			return System.IO.Path.Combine(PackageRoot, version.ToString());
		}

		static bool isPresent(AvailableVersions version)
		{
			return Directory.Exists(System.IO.Path.Combine(versionDirectory(version), "bin"));
		}

		/// <summary>
		/// The builds present in the program folder, oldest first, then Newest when any is.
		/// </summary>
		public static IEnumerable<AvailableVersions> GetAvailableVersions()
		{
			var present = builds.Where(isPresent).ToList();
			if (present.Count > 0)
				present.Add(AvailableVersions.Newest);
			return present;
		}

		public AvailableVersions Version { get; private set; }

		public void RequestDefaultVersion()
		{
			RequestVersion(defaultVersion, false);
		}

		/// <summary>
		/// Chooses the build the tool paths come from. With noAcl the build's Cygwin mounts
		/// leave Windows permissions alone (the noacl mount option in its etc\fstab).
		/// </summary>
		public void RequestVersion(AvailableVersions version, bool noAcl)
		{
			if (version == AvailableVersions.Newest)
				version = builds.Where(isPresent).DefaultIfEmpty(builds[builds.Length - 1]).Last();
			Version = version;
			string root = versionDirectory(version);
			binDirectory = System.IO.Path.Combine(root, "bin");
			if (Directory.Exists(binDirectory))
				writeFstab(root, noAcl);
			requested = true;
		}

		static void writeFstab(string root, bool noAcl)
		{
			string etc = System.IO.Path.Combine(root, "etc");
			Directory.CreateDirectory(etc);
			string options = noAcl ? "binary,noacl,posix=0,user" : "binary,posix=0,user";
			File.WriteAllText(System.IO.Path.Combine(etc, "fstab"), "none /cygdrive cygdrive " + options + " 0 0\n");
		}

		string tool(string name)
		{
			if (!requested)
				throw new InvalidOperationException("No rsync package version has been requested");
			string path = System.IO.Path.Combine(binDirectory, name + ".exe");
			return File.Exists(path) ? path : name;
		}

		public string RsyncPath { get { return tool("rsync"); } }

		public string SshPath { get { return tool("ssh"); } }

		public string SshKeygenPath { get { return tool("ssh-keygen"); } }

		public string KillPath { get { return tool("kill"); } }

		public string RsyncryptoPath { get { return tool("rsyncrypto"); } }

		public string GzipPath { get { return tool("gzip"); } }
	}
}
