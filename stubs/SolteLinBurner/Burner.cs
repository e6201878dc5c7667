// Stand-in for the SolteLin burning engine (SolteLin.Burner: Library, Engine, Device, DataDisc,
// DataFile), the native disc-writing library behind src/WelmeVio/Burner. Disc burners can't be
// had here: the engine finds no recorder on this host, so a burner asked for a drive reports that
// no drive has that letter. The members are the ones the burner calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace SolteLin.Burner
{
	public enum MediaProfile
	{
		Unknown, CdRom, CdR, CdRw, DvdRom, DvdMinusRSeq, DvdRam, DvdMinusRwRo, DvdMinusRwSeq,
		DvdMinusRDLSeq, DvdMinusRDLJump, DvdPlusRw, DvdPlusR, DvdPlusRDL, BdRom, BdRSrm, BdRRrm, BdRe, BdRSrmPow
	}

	public enum MediumReady { NoMedium, Ready }

	public enum FormatType { Erase, DVD_Quick, AutoDetectFormatSize, RestartWithBackgroundFormat }

	public enum BDFormatType { FullFormat, FormatFull }

	public enum BDFormatSubType { Default, ErasePartial, Restart, NoSpare }

	public enum ImageType { Iso9660, Joliet, Udf }

	// WriteMethod is the library's own enum, in src/SolteLin/Burner/VideoDVD.cs.

	public enum DeviceError { None, NoDevice, SystemError }

	public enum DataDiscError { None, NoDevice, SystemError }

	public enum DataDiscStatus
	{
		Initializing, BuildingImageHeader, WritingImageHeader, WritingImage, CachingSmallFiles,
		CachingNetworkFiles, CachingCdromFiles, Writing, WritingLeadOut
	}

	public enum DiskStatus { Empty, Incomplete, Complete }

	/// <summary>Transfer rate of single speed, in kilobytes a second.</summary>
	public static class Speed1xKB
	{
		public const double CD = 176.4;
		public const double DVD = 1385.0;
	}

	public static class Library
	{
		private static string traceLog;

		public static void Initialize() { traceLog = null; }

		public static void Shutdown() { DisableTraceLog(); }

		public static Engine CreateEngine() { return new Engine(); }

		public static DataDisc CreateDataDisc() { return new DataDisc(); }

		public static DataFile CreateDataFile() { return new DataFile(); }

		public static void EnableTraceLog(string file, bool append)
		{
			traceLog = file;
			if (!append)
				File.WriteAllText(file, "");
			File.AppendAllText(traceLog, "Trace log enabled; no recorder on this host" + Environment.NewLine);
		}

		public static void DisableTraceLog() { traceLog = null; }
	}

	public class Engine : IDisposable
	{
		private bool initialized;

		private string licensee;
		private string licenseKey;

		/// <summary>The licence is only recorded; the stand-in burns nothing that it could unlock.</summary>
		public void SetLicenseInfo(string name, string company, string key)
		{
			licensee = company;
			licenseKey = key;
		}

		public bool Initialize() { initialized = true; return initialized; }

		public void Shutdown() { initialized = false; }

		/// <summary>The recorders of this host: none.</summary>
		public DeviceEnumerator GetDevices() { return new DeviceEnumerator(new List<Device>()); }

		public void Dispose() { initialized = false; }
	}

	public class DeviceEnumerator : IDisposable
	{
		private readonly List<Device> devices;

		public DeviceEnumerator(List<Device> devices) { this.devices = devices; }

		public int Count { get { return devices.Count; } }

		public Device GetItem(int index) { return devices[index]; }

		public void Dispose() { devices.Clear(); }
	}

	public class SpeedDescriptor
	{
		public int TransferRateKB;
	}

	public class DiskInfo
	{
		public int LastTrack;
		public DiskStatus StatusOfDisk;
	}

	/// <summary>
	/// A recorder as the engine reports it; with no medium loaded every operation fails with
	/// DeviceError.NoDevice.
	/// </summary>
	public class Device : IDisposable
	{
		public char DriveLetter;
		public string Description = "";
		public MediaProfile MediaProfile = MediaProfile.Unknown;
		public MediumReady MediumReady = MediumReady.NoMedium;
		public int UnitReady = -1;
		public bool MediaIsDVD;
		public bool MediaIsBD;
		public bool MediaIsBlank;
		public bool MediaIsReWritable;
		public long MediaCapacity;
		public long MediaFreeSpace;
		public int NewSessionStartAddress;
		public int WriteSpeedKB;
		public int LastError = (int)DeviceError.None;
		public int LastSystemError;

		public List<SpeedDescriptor> GetWriteSpeeds() { return new List<SpeedDescriptor>(); }

		public bool Format(FormatType type) { return Fail(); }

		public bool FormatBD(BDFormatType type, BDFormatSubType subType) { return Fail(); }

		public bool Erase(bool quick) { return Fail(); }

		public bool ReadDiskInfo(DiskInfo info) { return Fail(); }

		public bool Eject(bool open) { return Fail(); }

		public bool Dismount() { return Fail(); }

		public void Refresh() { LastError = (int)DeviceError.None; }

		public void Dispose() { GC.SuppressFinalize(this); }

		private bool Fail()
		{
			LastError = (int)DeviceError.NoDevice;
			return false;
		}
	}

	public class DataFile : IDisposable
	{
		public bool IsDirectory;
		public string FilePath;
		public string LongFilename;
		public string ShortFilename;
		public bool Hidden;
		public List<DataFile> Children = new List<DataFile>();

		public void SetHiddenAttribute(ImageType imageType, bool hidden) { Hidden = hidden; }

		public void Dispose() { GC.SuppressFinalize(this); }
	}

	public class DataDisc_StatusEventArgs : EventArgs
	{
		public DataDiscStatus Status;
	}

	public class DataDisc_ProgressEventArgs : EventArgs
	{
		public long Position;
		public long All;
	}

	/// <summary>
	/// An image to write: the layout and how to write it. Writing needs a medium in the device, so
	/// it fails with DataDiscError.NoDevice.
	/// </summary>
	public class DataDisc : IDisposable
	{
		public Device Device;
		public int LoadTrackLayout;
		public int SessionStartAddress;
		public ImageType ImageType;
		public bool Bootable;
		public string VolumeLabel;
		public bool SimulateBurn;
		public WriteMethod WriteMethod;
		public bool CdRomXa;
		public bool CloseDisc;
		public bool CacheCDROMFiles;
		public bool CacheNetworkFiles;
		public DataDiscError LastError = DataDiscError.None;
		public int LastSystemError;
		private DataFile layout;

		public event EventHandler<DataDisc_StatusEventArgs> OnStatus;
		public event EventHandler<DataDisc_ProgressEventArgs> OnProgress;

		/// <summary>Size of the image: the files of the layout in 2048-byte blocks.</summary>
		public long ImageSizeInBytes
		{
			get { return layout == null ? 0 : Blocks(layout) * 2048L; }
		}

		public bool SetImageLayout(DataFile root, bool sortByFilename)
		{
			if (sortByFilename)
				root.Children.Sort((a, b) => string.CompareOrdinal(a.LongFilename, b.LongFilename));
			layout = root;
			return true;
		}

		public bool LoadFromDisc(int track)
		{
			LastError = DataDiscError.NoDevice;
			return false;
		}

		public bool WriteToDisc(bool writeImage)
		{
			if (OnStatus != null)
				OnStatus(this, new DataDisc_StatusEventArgs { Status = DataDiscStatus.Initializing });
			LastError = DataDiscError.NoDevice;
			return false;
		}

		public void Dispose() { layout = null; }

		private static long Blocks(DataFile file)
		{
			if (!file.IsDirectory)
				return File.Exists(file.FilePath) ? (new FileInfo(file.FilePath).Length + 2047) / 2048 : 0;
			long blocks = 1;
			foreach (DataFile child in file.Children)
				blocks += Blocks(child);
			return blocks;
		}
	}
}
