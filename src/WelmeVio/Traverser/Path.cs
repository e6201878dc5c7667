using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelmeVio.Functional;

namespace WelmeVio.Traverser
{
	/// <summary>
	/// A path held as a volume root (drive, share, volume GUID, device, or this machine's "/")
	/// and a list of components; a relative path has no root. Two paths are equal when root and
	/// components are; names compare as this machine's file system does (case-insensitive on
	/// Windows only).
	/// </summary>
	[Serializable]
	[Newtonsoft.Json.JsonConverter(typeof(JsonPathConverter))]
	public sealed class Path : ICygwinPath, IPath<Path>, IEquatable<Path>, IComparable<Path>
	{
		/// <summary>
		/// One name between separators.
		/// </summary>
		[Serializable]
		public struct Component : IEquatable<Component>, IComparable<Component>
		{
			private readonly string name;

			public static readonly Component Empty = new Component(string.Empty);

			public Component(string name)
			{
				this.name = name ?? string.Empty;
			}

			public string Name { get { return name ?? string.Empty; } }

			public bool IsEmpty { get { return Name.Length == 0; } }

			public static explicit operator Component(string name)
			{
				return new Component(name);
			}

			public bool Equals(Component other)
			{
				return NameComparer.Equals(Name, other.Name);
			}

			public override bool Equals(object obj)
			{
				return obj is Component && Equals((Component)obj);
			}

			public override int GetHashCode()
			{
				return NameComparer.GetHashCode(Name);
			}

			public int CompareTo(Component other)
			{
				return NameComparer.Compare(Name, other.Name);
			}

			public static bool operator ==(Component a, Component b)
			{
				return a.Equals(b);
			}

			public static bool operator !=(Component a, Component b)
			{
				return !a.Equals(b);
			}

			public override string ToString()
			{
				return Name;
			}
		}

		/// <summary>
		/// The server and share a UNC path's root names.
		/// </summary>
		[Serializable]
		public class ServerShare
		{
			public ServerShare(Component serverName, Component shareName)
			{
				ServerName = serverName;
				ShareName = shareName;
			}

			public Component ServerName { get; private set; }

			public Component ShareName { get; private set; }
		}

		enum RootKind
		{
			None,
			Drive,
			Unc,
			VolumeGuid,
			Device,
			Unix,
		}

		public const char NO_DRIVE_LETTER = '\0';

		const string LongPrefix = @"\\?\";
		/// <summary>The prefix (\\?\) that makes Windows take the rest of a path literally.</summary>
		public const string ParsingDisablingPrefix = LongPrefix;
		const string LongUncPrefix = @"\\?\UNC\";
		const string CygdrivePrefix = "/cygdrive/";

		/// <summary>
		/// Names and roots compare the way this machine's file system does.
		/// </summary>
		internal static readonly StringComparer NameComparer =
			Environment.OSVersion.Platform == PlatformID.Win32NT ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

		readonly RootKind kind;
		readonly string root;
		readonly bool isRelative;
		readonly Component[] components;

		/// <summary>
		/// The absolute path with no root and no components: stands for "no path".
		/// </summary>
		public static readonly Path Empty = new Path(RootKind.None, string.Empty, false, new Component[0]);

		/// <summary>
		/// The relative path with no components, to which relative names are appended.
		/// </summary>
		public static readonly Path EmptyRelative = new Path(RootKind.None, string.Empty, true, new Component[0]);

		Path(RootKind kind, string root, bool isRelative, Component[] components)
		{
			this.kind = kind;
			this.root = root;
			this.isRelative = isRelative;
			this.components = components;
		}

		public Path(string path)
		{
			var parsed = FromString(path);
			kind = parsed.kind;
			root = parsed.root;
			isRelative = parsed.isRelative;
			components = parsed.components;
		}

		#region Construction

		/// <summary>
		/// Reads a path as written: a drive ("C:\a"), a share ("\\server\share\a"), a long or
		/// volume GUID or device form ("\\?\..."), a rooted path of this machine ("/a"), else a
		/// relative path. Both separators split names; empty names are dropped.
		/// </summary>
		public static Path FromString(string path)
		{
			if (string.IsNullOrEmpty(path))
				return Empty;

			string rest;
			if (path.StartsWith(LongUncPrefix, StringComparison.OrdinalIgnoreCase))
				return FromUnc(path.Substring(LongUncPrefix.Length));
			if (path.StartsWith(LongPrefix) || path.StartsWith(@"\\.\"))
			{
				rest = path.Substring(LongPrefix.Length);
				if (IsDriveSpec(rest))
					return Rooted(RootKind.Drive, char.ToUpperInvariant(rest[0]) + ":", rest.Substring(2));
				var names = Split(rest);
				if (names.Length == 0)
					return Empty;
				if (names[0].StartsWith("Volume{", StringComparison.OrdinalIgnoreCase))
					return new Path(RootKind.VolumeGuid, path.Substring(0, LongPrefix.Length) + names[0], false, ToComponents(names.Skip(1)));
				// a device such as \\?\GLOBALROOT\Device\HarddiskVolumeShadowCopy1: every name up
				// to and including the one after "Device" belongs to the root
				int rootNames = 1;
				int device = Array.FindIndex(names, n => string.Equals(n, "Device", StringComparison.OrdinalIgnoreCase));
				if (device >= 0 && device + 1 < names.Length)
					rootNames = device + 2;
				return new Path(RootKind.Device, path.Substring(0, LongPrefix.Length) + string.Join(@"\", names.Take(rootNames)), false, ToComponents(names.Skip(rootNames)));
			}
			if (path.StartsWith(@"\\") || path.StartsWith("//"))
				return FromUnc(path.Substring(2));
			if (IsDriveSpec(path))
				return Rooted(RootKind.Drive, char.ToUpperInvariant(path[0]) + ":", path.Substring(2));
			// where / is the separator, a path written with Windows separators (\tmp\x) is rooted there too
			if (path[0] == '/' || path[0] == System.IO.Path.DirectorySeparatorChar || (path[0] == '\\' && System.IO.Path.DirectorySeparatorChar == '/'))
				return Rooted(RootKind.Unix, "/", path);
			return new Path(RootKind.None, string.Empty, true, ToComponents(Split(path)));
		}

		/// <summary>
		/// As FromString; a path rooted without a volume ("\Windows") is taken as relative when
		/// asked, so it stands for that folder on any volume, and %VARIABLES% are expanded when
		/// asked.
		/// </summary>
		public static Path FromString(string path, bool rootedWithoutVolumeIsRelative, bool expandEnvironmentVariables)
		{
			if (expandEnvironmentVariables && path != null)
				path = Environment.ExpandEnvironmentVariables(path);
			if (rootedWithoutVolumeIsRelative && path != null && path.StartsWith(@"\") && !path.StartsWith(@"\\"))
				return FromRelativePath(path);
			return FromString(path);
		}

		/// <summary>
		/// As FromString, but a relative string is taken as a file system path from the current
		/// directory.
		/// </summary>
		public static Path FromStringPath(string path)
		{
			var result = FromString(path);
			if (result.isRelative && !result.IsEmpty)
				return FromString(System.IO.Path.GetFullPath(path));
			return result;
		}

		/// <summary>
		/// A relative path from a string; any root in the string is dropped.
		/// </summary>
		public static Path FromRelativePath(string path)
		{
			return FromString(path).PathWithoutVolumeRoot;
		}

		public static Path RelativeFromComponents(IEnumerable<Component> components)
		{
			return new Path(RootKind.None, string.Empty, true, components.Where(c => !c.IsEmpty).ToArray());
		}

		/// <summary>
		/// "/cygdrive/c/a" is C:\a; "//server/share/a" is a share; any other string is read by
		/// FromString.
		/// </summary>
		public static Path FromCygwinPath(string path)
		{
			if (!string.IsNullOrEmpty(path) && path.StartsWith(CygdrivePrefix, StringComparison.OrdinalIgnoreCase)
				&& path.Length > CygdrivePrefix.Length && char.IsLetter(path[CygdrivePrefix.Length])
				&& (path.Length == CygdrivePrefix.Length + 1 || path[CygdrivePrefix.Length + 1] == '/'))
			{
				return Rooted(RootKind.Drive, char.ToUpperInvariant(path[CygdrivePrefix.Length]) + ":", path.Substring(CygdrivePrefix.Length + 1));
			}
			return FromString(path);
		}

		/// <summary>
		/// "C:\" for drive C as a volume root; without the root, "C:" alone, which Windows reads
		/// relative to the drive's current folder.
		/// </summary>
		public static Path FromDriveLetter(WelmeVio.IO.DriveLetter driveLetter, bool asVolumeRoot)
		{
			if (asVolumeRoot)
				return FromString(driveLetter.Path);
			return RelativeFromComponents(new[] { new Component(driveLetter.Drive) });
		}

		public static Path FromVolumeGuid(Guid guid)
		{
			return new Path(RootKind.VolumeGuid, LongPrefix + "Volume" + guid.ToString("B"), false, new Component[0]);
		}

		/// <summary>
		/// The volume GUID root of the volume named, where the name holds one; otherwise the
		/// volume root of the path given.
		/// </summary>
		public static Path GetVolumeGuidOrDefault(string volume)
		{
			return FromStringPath(volume).VolumeRoot;
		}

		public static bool AreVolumeRootsEqual(Path a, Path b)
		{
			return a.VolumeRoot == b.VolumeRoot;
		}

		/// <summary>
		/// The longest path that all the given paths are at or under; Empty when they share no
		/// root or none are given.
		/// </summary>
		public static Path LeastUpperBound(IEnumerable<Path> paths)
		{
			Path result = null;
			foreach (var path in paths)
			{
				if (result == null)
				{
					result = path;
					continue;
				}
				if (!result.SameRoot(path))
					return Empty;
				int n = 0;
				while (n < result.components.Length && n < path.components.Length && result.components[n] == path.components[n])
					n++;
				result = result.Take(n);
			}
			return result ?? Empty;
		}

		/// <summary>
		/// The folder where jobs keep their working files (the preferences' TemporaryWorkDirectory).
		/// </summary>
		public static Path TemporaryWorkDirectory
		{
			get { return FromStringPath(WelmeVio.Preferences.BasicPreferences.GetInstance().TemporaryWorkDirectory); }
		}

		/// <summary>
		/// A new name in the temporary folder, nothing created there; the prefix starts the name.
		/// </summary>
		public static Path GetRandomTempFilePath(string prefix = "")
		{
			return FromStringPath(System.IO.Path.GetTempPath()) / new Component(prefix + Guid.NewGuid().ToString("N"));
		}

		static Path FromUnc(string rest)
		{
			var names = Split(rest);
			if (names.Length < 2)
				return new Path(RootKind.Unc, @"\\" + string.Join(@"\", names), false, new Component[0]);
			return new Path(RootKind.Unc, @"\\" + names[0] + @"\" + names[1], false, ToComponents(names.Skip(2)));
		}

		static Path Rooted(RootKind kind, string root, string rest)
		{
			return new Path(kind, root, false, ToComponents(Split(rest)));
		}

		static bool IsDriveSpec(string s)
		{
			return s.Length >= 2 && char.IsLetter(s[0]) && s[1] == ':' && (s.Length == 2 || s[2] == '\\' || s[2] == '/');
		}

		static string[] Split(string s)
		{
			return s.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
		}

		static Component[] ToComponents(IEnumerable<string> names)
		{
			return names.Where(n => n != ".").Select(n => new Component(n)).ToArray();
		}

		Path Take(int n)
		{
			return new Path(kind, root, isRelative, components.Take(n).ToArray());
		}

		Path WithComponents(IEnumerable<Component> newComponents)
		{
			return new Path(kind, root, isRelative, newComponents.ToArray());
		}

		bool SameRoot(Path other)
		{
			return kind == other.kind && isRelative == other.isRelative && NameComparer.Equals(root, other.root);
		}

		#endregion

		#region Parts

		public IList<Component> Components { get { return Array.AsReadOnly(components); } }

		/// <summary>
		/// No components, and no root.
		/// </summary>
		public bool IsEmpty { get { return components.Length == 0 && kind == RootKind.None; } }

		public bool IsRelativePath { get { return isRelative; } }

		/// <summary>
		/// Empty: every absolute path lies under it.
		/// </summary>
		bool IsTop { get { return kind == RootKind.None && !isRelative && components.Length == 0; } }

		public bool IsVolumeRoot { get { return kind != RootKind.None && components.Length == 0; } }

		/// <summary>
		/// The last name; for a volume root, the root itself ("C:"), which is also its name
		/// below Empty; empty for an empty path.
		/// </summary>
		public Component FileName
		{
			get
			{
				if (components.Length > 0)
					return components[components.Length - 1];
				return new Component(root);
			}
		}

		/// <summary>
		/// The path without its last name; a root's parent is Empty.
		/// </summary>
		public Path Parent
		{
			get
			{
				if (components.Length == 0)
					return isRelative ? EmptyRelative : Empty;
				return Take(components.Length - 1);
			}
		}

		public Path VolumeRoot { get { return Take(0); } }

		public Path PathWithoutVolumeRoot { get { return RelativeFromComponents(components); } }

		public Maybe<char> DriveLetter
		{
			get { return kind == RootKind.Drive ? Maybe.Create(root[0]) : Maybe<char>.Nothing; }
		}

		/// <summary>
		/// The server and share, for a path on a share (\\server\share\...).
		/// </summary>
		public Maybe<ServerShare> IsUncPath
		{
			get
			{
				var names = Split(root);
				if (kind != RootKind.Unc || names.Length < 2)
					return Maybe<ServerShare>.Nothing;
				return Maybe.Create(new ServerShare(new Component(names[0]), new Component(names[1])));
			}
		}

		public Maybe<Guid> VolumeGuid
		{
			get
			{
				Guid guid;
				if (kind == RootKind.VolumeGuid && Guid.TryParse(root.Substring(LongPrefix.Length + "Volume".Length), out guid))
					return Maybe.Create(guid);
				return Maybe<Guid>.Nothing;
			}
		}

		/// <summary>
		/// Lower is the better name for a volume: a drive letter, then a folder mount point, then
		/// a share, then a volume GUID, then anything else.
		/// </summary>
		public int GetVolumeRootPriority()
		{
			switch (kind)
			{
				case RootKind.Drive: return components.Length == 0 ? 0 : 1;
				case RootKind.Unix: return components.Length == 0 ? 0 : 1;
				case RootKind.Unc: return 2;
				case RootKind.VolumeGuid: return 3;
				default: return 4;
			}
		}

		#endregion

		#region Forms

		char Separator
		{
			get { return kind == RootKind.Unix || kind == RootKind.None ? System.IO.Path.DirectorySeparatorChar : '\\'; }
		}

		string Join(string prefix, char separator, bool rootSlash)
		{
			var sb = new StringBuilder(prefix);
			if (kind != RootKind.None && kind != RootKind.Unix && (rootSlash || components.Length > 0))
				sb.Append(separator);
			for (int i = 0; i < components.Length; i++)
			{
				if (i > 0)
					sb.Append(separator);
				sb.Append(components[i].Name);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The path as people write it: "C:\a\b", "C:\" for a root, "a\b" when relative; on this
		/// machine's own root, "/a/b".
		/// </summary>
		public string LogicalPath
		{
			get
			{
				if (kind == RootKind.Unix)
					return "/" + Join(string.Empty, '/', false);
				return Join(root, Separator, true);
			}
		}

		/// <summary>
		/// The form the file system calls take: the logical path without a long-path prefix
		/// where the root allows it.
		/// </summary>
		public string NormalPath { get { return LogicalPath; } }

		/// <summary>
		/// The form for native calls: long-path ("\\?\") for drives and shares.
		/// </summary>
		public string FullPath
		{
			get
			{
				switch (kind)
				{
					case RootKind.Drive: return LongPrefix + LogicalPath;
					case RootKind.Unc: return LongUncPrefix + LogicalPath.Substring(2);
					default: return LogicalPath;
				}
			}
		}

		public string NativePath { get { return FullPath; } }

		/// <summary>
		/// "/cygdrive/c/a" for C:\a; "//server/share/a" for a share; names joined by "/"
		/// otherwise ("." for a relative path without names).
		/// </summary>
		public string CygwinPath
		{
			get
			{
				switch (kind)
				{
					case RootKind.Drive:
						return CygdrivePrefix + char.ToLowerInvariant(root[0]) + string.Concat(components.Select(c => "/" + c.Name));
					case RootKind.Unix:
					case RootKind.None:
						// A relative path with no names is the folder itself.
						if (isRelative && components.Length == 0)
							return ".";
						return LogicalPath.Replace('\\', '/');
					default:
						return Join(root, '\\', true).Replace('\\', '/');
				}
			}
		}

		/// <summary>
		/// The folder's contents in rsync's form: the Cygwin path with a trailing "/", so a copy
		/// doesn't add the folder's own name at the other end.
		/// </summary>
		public string CygwinDirPath { get { return CygwinPath.EndsWith("/") ? CygwinPath : CygwinPath + "/"; } }

		public Path LocalPath { get { return this; } }

		public Path WithLocalPath(Path localPath)
		{
			return localPath;
		}

		public override string ToString()
		{
			return LogicalPath;
		}

		#endregion

		#region Joining and relating

		public Path Construct(Component component)
		{
			return this / component;
		}

		public static Path operator /(Path path, Component component)
		{
			if (component.IsEmpty)
				return path;
			if (path.IsTop)
			{
				// below Empty, the first name is a volume root
				var rooted = FromString(component.Name + @"\");
				if (rooted.kind != RootKind.None)
					return rooted;
			}
			var newComponents = new Component[path.components.Length + 1];
			path.components.CopyTo(newComponents, 0);
			newComponents[path.components.Length] = component;
			return path.WithComponents(newComponents);
		}

		public static Path operator /(Path path, Path relative)
		{
			return path.ApplyRelative(relative);
		}

		/// <summary>
		/// This path followed by the names of the other (its root, if any, is ignored).
		/// </summary>
		public Path ApplyRelative(Path relative)
		{
			return WithComponents(components.Concat(relative.components));
		}

		/// <summary>
		/// The names of this path below root, as a relative path; this path itself when it is not
		/// at or under root.
		/// </summary>
		public Path RelativeTo(Path root)
		{
			return ComponentsRelativeTo(root).Match(() => this, RelativeFromComponents);
		}

		/// <summary>
		/// The names below root, or Nothing when this path is not at or under it. Below Empty, a
		/// rooted path's first name is its volume root ("C:").
		/// </summary>
		public Maybe<IEnumerable<Component>> ComponentsRelativeTo(Path root)
		{
			if (!IsSubPathOrEqual(root))
				return Maybe<IEnumerable<Component>>.Nothing;
			if (root.IsTop && kind != RootKind.None)
				return Maybe.Create<IEnumerable<Component>>(new[] { new Component(this.root) }.Concat(components).ToArray());
			return Maybe.Create<IEnumerable<Component>>(components.Skip(root.components.Length).ToArray());
		}

		/// <summary>
		/// The names leading from basePath down to this path, where this path lies at or under
		/// root; Nothing otherwise.
		/// </summary>
		public Maybe<IEnumerable<Component>> ComponentsRelativeToRootAnd(Path root, Path basePath)
		{
			if (root == null || !IsSubPathOrEqual(root))
				return Maybe<IEnumerable<Component>>.Nothing;
			return ComponentsRelativeTo(basePath);
		}

		/// <summary>
		/// Moves this path from under one root to under another: "C:\a\b" reparented from "C:\a"
		/// to "D:\x" is "D:\x\b". A path not under the old root is returned unchanged.
		/// </summary>
		public Path Reparent(Path oldRoot, Path newRoot)
		{
			return ComponentsRelativeTo(oldRoot).Match(() => this, names => newRoot.WithComponents(newRoot.components.Concat(names)));
		}

		/// <summary>
		/// Strictly under parent.
		/// </summary>
		public bool IsSubPath(Path parent)
		{
			return IsSubPathOrEqual(parent) && !Equals(parent);
		}

		public bool IsSubPathOrEqual(Path parent)
		{
			if (parent.IsTop)
				return !isRelative;
			if (!SameRoot(parent) || components.Length < parent.components.Length)
				return false;
			for (int i = 0; i < parent.components.Length; i++)
				if (components[i] != parent.components[i])
					return false;
			return true;
		}

		/// <summary>
		/// Whether the other path is this one or lies under it.
		/// </summary>
		public bool Contains(Path path)
		{
			return path.IsSubPathOrEqual(this);
		}

		public Path RemoveComponent(Component component)
		{
			return WithComponents(components.Where(c => c != component));
		}

		#endregion

		#region On disk

		/// <summary>
		/// Whether a file (not a directory) is at this path on this machine.
		/// </summary>
		public bool IsFile()
		{
			return !IsEmpty && System.IO.File.Exists(NormalPath);
		}

		public bool IsDirectory()
		{
			return !IsEmpty && System.IO.Directory.Exists(NormalPath);
		}

		/// <summary>
		/// Whether the path is on a share or on a volume this machine mounts from the network.
		/// </summary>
		public bool IsOnNetworkVolume
		{
			get
			{
				if (kind == RootKind.Unc)
					return true;
				if (kind != RootKind.Drive && kind != RootKind.Unix)
					return false;
				var drive = System.IO.DriveInfo.GetDrives()
					.Where(d => FromString(d.Name).Contains(this))
					.OrderByDescending(d => d.Name.Length)
					.FirstOrDefault();
				return drive != null && drive.DriveType == System.IO.DriveType.Network;
			}
		}

		/// <summary>
		/// The file system's extended information of what is at this path; Nothing when it can't
		/// be read.
		/// </summary>
		public Maybe<ExtendedFileInfo> ExtendedFileInfo
		{
			get
			{
				try
				{
					return Maybe.Create(WelmeVio.Traverser.ExtendedFileInfo.FromPath(this));
				}
				catch (System.ComponentModel.Win32Exception)
				{
					return Maybe<ExtendedFileInfo>.Nothing;
				}
			}
		}

		#endregion

		#region Equality

		public bool Equals(Path other)
		{
			if (ReferenceEquals(other, null))
				return false;
			return SameRoot(other) && components.SequenceEqual(other.components);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Path);
		}

		public override int GetHashCode()
		{
			int hash = NameComparer.GetHashCode(root) ^ (isRelative ? 1 : 0);
			foreach (var c in components)
				hash = hash * 31 + c.GetHashCode();
			return hash;
		}

		public int CompareTo(Path other)
		{
			return NameComparer.Compare(LogicalPath, other.LogicalPath);
		}

		public static bool operator ==(Path a, Path b)
		{
			if (ReferenceEquals(a, b))
				return true;
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
				return false;
			return a.Equals(b);
		}

		public static bool operator !=(Path a, Path b)
		{
			return !(a == b);
		}

		#endregion

		#region ICygwinPath

		ICygwinPath IPath<ICygwinPath>.Parent { get { return Parent; } }

		ICygwinPath IPath<ICygwinPath>.Construct(Component component)
		{
			return Construct(component);
		}

		ICygwinPath IPath<ICygwinPath>.WithLocalPath(Path localPath)
		{
			return WithLocalPath(localPath);
		}

		#endregion
	}
}
