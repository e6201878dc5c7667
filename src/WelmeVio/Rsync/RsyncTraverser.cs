using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using FileInfo = WelmeVio.Traverser.FileInfo;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Rsync
{
	/// <summary>
	/// Walks a folder that rsync reaches (a remote shell or daemon path, or a local one) through
	/// rsync --list-only, one folder a listing. Lines of the listing that are not entries are
	/// handed on through OutputEvent.
	/// </summary>
	public class RsyncTraverser : Traverser.Traverser
	{
		// e.g. "drwxr-xr-x          4,096 2020/01/31 12:00:00 name"
		static readonly Regex rxEntry = new Regex(@"^([-dlcbps])[-rwxsStT]{9}\S*\s+([\d,\.]+)\s+(\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2})\s(.+)$", RegexOptions.CultureInvariant);

		readonly ICygwinPath path;
		readonly RsyncWrapper wrapper;
		Listing listing;

		public RsyncTraverser(ICygwinPath path, RsyncWrapper wrapper)
		{
			this.path = path;
			this.wrapper = wrapper;
		}

		public event RsyncWrapper.OutputTextHandler OutputEvent;

		public ICygwinPath ICygwinPath
		{
			get { return path; }
		}

		/// <summary>
		/// This traverser, made to list its folder afresh, for counting what the folders on the
		/// medium hold now.
		/// </summary>
		public RsyncTraverser GetMediaUsageTraverser()
		{
			listing = null;
			return this;
		}

		/// <summary>
		/// How rsync ended the listing of this folder (listing it first when it has not been).
		/// </summary>
		public RsyncExitCode ExitCode
		{
			get { return list().ExitCode; }
		}

		class Listing
		{
			public RsyncExitCode ExitCode;
			public Maybe<FileInfo> Self = Maybe<FileInfo>.Nothing;
			public readonly List<KeyValuePair<Path.Component, FileInfo>> Entries = new List<KeyValuePair<Path.Component, FileInfo>>();
		}

		void onOutput(Maybe<string> text, bool detailed)
		{
			if (OutputEvent != null)
				OutputEvent(text, detailed);
		}

		Listing list()
		{
			if (listing != null)
				return listing;
			var result = new Listing();
			RsyncWrapper.OutputTextHandler handler = (text, detailed) =>
			{
				foreach (var line in text)
				{
					var match = rxEntry.Match(line.TrimEnd('\r', '\n'));
					if (!match.Success)
					{
						onOutput(line, detailed);
						continue;
					}
					bool isDirectory = match.Groups[1].Value == "d";
					string name = match.Groups[4].Value;
					if (match.Groups[1].Value == "l")
					{
						int arrow = name.IndexOf(" -> ", StringComparison.Ordinal);
						if (arrow >= 0)
							name = name.Substring(0, arrow);
					}
					ulong size;
					ulong.TryParse(match.Groups[2].Value.Replace(",", "").Replace(".", ""), NumberStyles.None, CultureInfo.InvariantCulture, out size);
					DateTime modified;
					DateTime.TryParseExact(match.Groups[3].Value, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out modified);
					var info = new FileInfo(size, modified, modified, isDirectory ? FileAttributes.Directory : FileAttributes.Normal);
					if (name == ".")
						result.Self = Maybe<FileInfo>.Just(info);
					else
						result.Entries.Add(new KeyValuePair<Path.Component, FileInfo>(new Path.Component(name), info));
				}
			};
			wrapper.OutputEvent += handler;
			try
			{
				result.ExitCode = wrapper.ListOnly(path);
			}
			finally
			{
				wrapper.OutputEvent -= handler;
			}
			listing = result;
			return result;
		}

		Maybe<FileInfo> entryInParent()
		{
			var parent = new RsyncTraverser(path.Parent, wrapper);
			foreach (var entry in parent.list().Entries)
				if (entry.Key == path.FileName)
					return Maybe<FileInfo>.Just(entry.Value);
			return Maybe<FileInfo>.Nothing;
		}

		public override Path.Component GetName()
		{
			return path.FileName;
		}

		public override bool DirectoryExists()
		{
			var l = list();
			return l.ExitCode == RsyncExitCode.Success && l.Self.Select(i => i.IsDirectory).FromMaybe(false);
		}

		public override bool FileExists()
		{
			return entryInParent().Select(i => !i.IsDirectory).FromMaybe(false);
		}

		public override FileInfo GetFileInfo()
		{
			if (DirectoryExists())
				return list().Self.FromMaybe(FileInfo.Empty);
			return entryInParent().FromMaybe(FileInfo.Empty);
		}

		public override IFileDictionary GetFiles()
		{
			return new FileDictionary(list().Entries.Where(e => !e.Value.IsDirectory));
		}

		public override Path GetPath()
		{
			return path.LocalPath;
		}

		public override IEnumerator<Traverser.Traverser> GetEnumerator()
		{
			foreach (var entry in list().Entries.Where(e => e.Value.IsDirectory))
			{
				var child = new RsyncTraverser(path.Construct(entry.Key), wrapper);
				child.OutputEvent += (text, detailed) => onOutput(text, detailed);
				yield return child;
			}
		}

		public override Traverser.Traverser BaseTraverser
		{
			get { return this; }
		}
	}
}
