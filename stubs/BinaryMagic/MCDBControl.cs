// Stand-in for Binary Magic's MCDB disc-writing control (BinaryMagic.MCDBControl), the second
// burning engine src/WelmeVio/Burner's MagicBurner drives. Disc burners can't be had here: no drive
// letter selects a recorder, so no disc is erasable and a burn does not start. The members are the
// ones MagicBurner calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace BinaryMagic
{
	public delegate void DoneEvent(int DeviceId, bool Failed);

	public delegate void VerifyDoneEvent(int DeviceId, int FileId, bool Failed);

	public class MCDBControl
	{
		public string AuthorizationKey;
		public string AuthorizationName;
		public bool BurnProof;
		public int CacheSize;
		public bool FinalizeDisc;
		public bool JolietFS;
		public string MCDBVersion;
		public bool PerformCloseTrackOnly;
		public bool PerformOPC;
		public int PostGapSize;
		public bool ReplaceFile;
		public bool TestWrite;
		public bool UDFBridge;
		public string VolumeID;

		public event DoneEvent OnEraseDone;
		public event DoneEvent OnWriteDone;
		public event VerifyDoneEvent OnVerifyDone;

		private readonly List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
		private int readSpeed;
		private int writeSpeed;
		private int selectedDevice = -1;

		public void DeviceSpeed(int read, int write)
		{
			readSpeed = read;
			writeSpeed = write;
		}

		/// <summary>No recorder answers to any letter on this host.</summary>
		public bool SelectDeviceByLetter(byte letter)
		{
			selectedDevice = -1;
			return false;
		}

		public void ClearAll()
		{
			files.Clear();
		}

		public bool InsertFile(string discPath, string file)
		{
			if (!File.Exists(file))
				return false;
			files.Add(new KeyValuePair<string, string>(discPath, file));
			return true;
		}

		public bool InsertDir(string discPath, string directory, string pattern, bool recursive, bool includeDirectory)
		{
			if (!Directory.Exists(directory))
				return false;
			foreach (string file in Directory.GetFiles(directory, pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
				files.Add(new KeyValuePair<string, string>(discPath, file));
			return true;
		}

		public int SessionsOnDisc()
		{
			return 0;
		}

		public bool ImportSession(int session, string discPath)
		{
			return selectedDevice >= 0;
		}

		public bool Prepare()
		{
			return selectedDevice >= 0;
		}

		/// <summary>Starts a write on the selected recorder; without one nothing starts.</summary>
		public bool Burn()
		{
			return selectedDevice >= 0;
		}

		public bool Erasable()
		{
			return selectedDevice >= 0;
		}

		public bool EraseDisc(bool quick)
		{
			return selectedDevice >= 0;
		}

		/// <summary>Size of the image in 2048-byte blocks.</summary>
		public long ImageSize()
		{
			long blocks = 0;
			foreach (KeyValuePair<string, string> file in files)
				blocks += (new FileInfo(file.Value).Length + 2047) / 2048;
			return blocks;
		}

		public long BlocksWritten()
		{
			return 0;
		}
	}
}
