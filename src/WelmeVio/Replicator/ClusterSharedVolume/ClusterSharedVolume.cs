using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.Logging;
using WelmeVio.SupportedApplications;

namespace WelmeVio.Replicator.ClusterSharedVolume
{
	/// <summary>
	/// A disk might be used for different purposes. One of them being a cluster shared volume, in 
	/// which case the way backups are handled is different.
	/// </summary>
	public class ClusterSharedVolume
	{
		private Path path;
		private bool isCSV;
		private Path guidPath = Path.Empty;
		private Path mountPoint = Path.Empty;
		
		public static readonly string CSVFixedDirName = "ClusterStorage";
		
		/// <summary>
		/// Returns true if the path passed is a volume being shared by hyper V, false otherwise.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static bool IsPathOnSharedVolume(Path path)
		{
			bool result = false;
			
			if (!SupportsCSV)
				return result;
			
			result = ClusterAPI.IsPathOnSharedVolume(path);
			
			return result;		
		}
		
		public ClusterSharedVolume(Path path)
		{
			this.path = path;
			this.isCSV = false;
			
			if ( SupportsCSV)
			{
				// The substring test on the logical path is cheap and runs before any filesystem
				// or cluster call, so paths outside ClusterStorage never reach them. A non-CSV
				// host skips this block and stays non-CSV.
				if ( !path.LogicalPath.ToLowerInvariant().Contains(CSVFixedDirName.ToLowerInvariant()))
				{
					this.isCSV = false;
					return;
				}
				
				// minimise the number of Windows calls 
				// because they can take a very long time when the drive is in use
				FilesystemTraverser traverser = new FilesystemTraverser(path);
				if (!traverser.DirectoryExists())
				{
					isCSV = false;
					return;
				}
				
				// Only reached when the path names ClusterStorage and the directory exists, so the
				// slow cluster query runs for real candidates only.
				this.isCSV = ClusterAPI.IsPathOnSharedVolume(this.path);
			}
			
			if (!IsCSV) 
			{
				guidPath = Path.Empty;
				mountPoint = Path.Empty;
			}
			else 
			{
				// The mount point is captured once here; PrepareForBackup and ClearBackupState
				// both act on it, so it must be set before either is called.
				mountPoint = ClusterAPI.GetVolumeMountPoint(this.path);
			}
		}
		
		/// <summary>
		/// Gets the base path that all CSV volumes exist.
		/// </summary>
		public static Path CSVBasePath
		{
			get
			{
				// %SystemDrive% expands to a drive letter without a trailing separator, such as
				// "C:", so a backslash is added to give a root like "C:\".
				String systemDrive = System.Environment.ExpandEnvironmentVariables("%SystemDrive%");
				if (!systemDrive.EndsWith(@"\"))
				{
					systemDrive = systemDrive + "\\";
				}
				return Path.FromString(systemDrive).Construct(new Path.Component(CSVFixedDirName));
			}
		}
		
		public static bool SupportsCSV
		{
			get
			{
				return WindowsInfo.Instance.SupportsHyperVCSV;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance is CSV.
		/// </summary>
		public bool IsCSV
		{
			get
			{
				return isCSV;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance is being backed up.
		/// </summary>
		public bool IsBeingBackedUp
		{
			get
			{
				if (!IsCSV) 
					return false;
				
				// Only a positive BackupState counts as being backed up; the -1 returned when WMI
				// fails or finds no match reads as not being backed up.
				return (GetCSVBackupStatus() > 0);
			}
		}
		
		/// <summary>
		/// Gets the path to the CSV volume on disk
		/// </summary>
		public Path GuidPath
		{
			get
			{
				return guidPath;
			}
		}

		/// <summary>
		/// Gets the path to the CSV from within VMs
		/// </summary>
		public Path CSVPath
		{
			get
			{
				return this.path;
			}
		}

		/// <summary>
		/// Get the GUID of this CSV volume
		/// </summary>
		public Path VolumeNameForMountPoint
		{
			get
			{
				try 
				{
					// Any failure yields Path.Empty instead of an exception, so callers must treat
					// an empty result as unknown.
					return ClusterAPI.GetVolumeNameForVolumeMountPoint(this.CSVPath);
				}
				catch
				{
					// backup already started, don't worry.
					return Path.Empty;
				}
			}
		}
		
		/// <summary>
		/// Prepares for backup.
		/// </summary>
		public Path PrepareForBackup()
		{
			if (!isCSV) 
				return Path.Empty;
			
			
			// The returned path is kept in guidPath, so GuidPath stays empty until this has run on
			// a CSV.
			guidPath = ClusterAPI.PrepareSharedVolumeForBackup(this.mountPoint);
			return guidPath;
		}
		
		/// <summary>
		/// Clears the backup state.
		/// </summary>
		public void ClearBackupState()
		{
			if (!IsCSV) 
				return;
			
			ClusterAPI.ClearBackupState(this.mountPoint);
		}
		
		public static bool IsVolumeGuidCSV(Path volumeGuid)
		{
			foreach (ClusterSharedVolume aCSV in GetAllCSVsFromSystemVolume())
			{
				// Each call lists every CSV under the system drive and queries each one's volume
				// name, so the cost grows with the number of CSVs.
				if (volumeGuid.Contains(aCSV.VolumeNameForMountPoint))
					return true;
			}
			return false;
		}
		public static IEnumerable<ClusterSharedVolume> GetAllCSVsFromSystemVolume()
		{
			String systemDrive = System.Environment.ExpandEnvironmentVariables("%SystemDrive%");
			if (!systemDrive.EndsWith(@"\"))
			{
				systemDrive = systemDrive + "\\";
			}
			return ClusterSharedVolume.GetAllCSVsFromVolume(Path.FromString(systemDrive));
		}
		
		public static IEnumerable<ClusterSharedVolume> GetAllCSVsFromVolume(Path volumeRoot)
		{
			List<ClusterSharedVolume> csvs = new List<ClusterSharedVolume>();
			
			// Only direct child directories of ClusterStorage are tested, and each one is kept
			// only if it is confirmed as a CSV.
			FilesystemTraverser traverser = new FilesystemTraverser(volumeRoot / (Path.Component)CSVFixedDirName);
			if (!traverser.DirectoryExists()) 
				return csvs;
			
			foreach (Path path in traverser.GetDirectoryPaths())
			{
				ClusterSharedVolume candidateCSV = new ClusterSharedVolume(path);
				if (candidateCSV.IsCSV)
					csvs.Add(candidateCSV);
			}
			
			return csvs;
		}
		
		/// <summary>
		/// Check whether a path exists on ANY CSV
		/// </summary>
        /// <param name="path">The path to check</param>
		/// <returns></returns>
		public static bool IsOnCSV(Path path)
		{
			Path volumeRoot = path.VolumeRoot;
	        
			if (volumeRoot.IsEmpty)
				return false;
	        
	        // Only the CSVs under the path's own volume root are searched, not those under the
	        // system drive.
	        if (GetAllCSVsFromVolume(volumeRoot).Any(csv => csv.PathIsOnCSV(path)))
	          return true;
			return false;		
		}
		
		/// <summary>
		/// Returns whether the path supplied is on this CSV.
		/// </summary>
		/// <param name="path">The path to check</param>
		/// <returns></returns>
		public bool PathIsOnCSV(Path path)
		{
			// A path counts as on this CSV when it is the CSV root itself or anything below it.
			return path.IsSubPath(this.CSVPath) || (path.Equals(this.CSVPath));
		}

		
		/// <summary>
		/// Return the result code for checking the CSVs backup status in WMI
		/// </summary>
		/// <returns></returns>
		private int GetCSVBackupStatus()
		{
			string wmiQuery = String.Format("select * FROM MSCluster_ClusterSharedVolume");
				
			try 
			{
				ManagementScope scope = new ManagementScope(@"\\.\root\MSCluster");
				scope.Connect();
					
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new SelectQuery(wmiQuery)))
				{
					foreach (ManagementObject result in searcher.Get())
					{
						// The WMI Name is matched against the CSV path without regard to case. The
						// first match returns at once, and a non-numeric BackupState makes Parse
						// throw, which is logged below.
						if (String.Compare(result["Name"].ToString(), this.CSVPath.LogicalPath, true) == 0) 
							return Int32.Parse(result["BackupState"].ToString());
					}
				}
			}
			catch (Exception e)
			{
				EventLog.AlternateLog("ClusterSharedVolume", string.Format("Error getting backup status for {0} - {1}", this.CSVPath.LogicalPath, e.ToString()));
			}
			
			// if we can't determine the state, return -1
			EventLog.AlternateLog("ClusterSharedVolume", string.Format("Error getting backup status for {0} - not found by WMI", this.CSVPath.LogicalPath));
			// The not-found message is also logged after an exception, so one failure writes two
			// log entries.
			return -1;
		}
		
		/// <summary>
		/// Returns true if the ClusterStorage folder exist in system drive.
		/// </summary>
		public static bool IsCSVFixedDirExist
		{            
			get
			{
			  string csvSystemDrivePath = string.Format(@"%SystemDrive%\{0}", CSVFixedDirName);
              String sysCSVFixedDirName = System.Environment.ExpandEnvironmentVariables(csvSystemDrivePath);
              
              if (!System.IO.Directory.Exists(sysCSVFixedDirName))
              	return false;
              
              return true;
			}
		}

		/// <summary>
		/// Compare based on the CSV paths
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			
				
			if (!(obj is ClusterSharedVolume))
				return false;
			
			ClusterSharedVolume that = obj as ClusterSharedVolume;
			
			return ((this.CSVPath).Equals(that.CSVPath));
		}
		
		/// <summary>
		/// Hash code based on CSV paths being equal
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Hashes the same logical path that Equals compares through CSVPath, so equal volumes
			// hash alike.
			return CSVPath.LogicalPath.GetHashCode();
		}
		
		public static bool operator ==(ClusterSharedVolume a, ClusterSharedVolume b) 
		{
			// The left operand must not be null, because Equals is called on it directly.
			return a.Equals(b); 
		}
		
		public static bool operator !=(ClusterSharedVolume a, ClusterSharedVolume b) 
		{ 
			return !a.Equals(b); 
		}
		
		public override string ToString()
		{
			return string.Format("CSV Path: {0}, name = {1}, IsCSV = {2}", this.CSVPath.LogicalPath, this.GuidPath.LogicalPath, this.IsCSV);
		}
		
		public static bool MachineHasCSV
		{
			get
			{
				if (!SupportsCSV)
					return false;
				
				if (!IsCSVFixedDirExist)
					return false;
				
				IEnumerable<ClusterSharedVolume> enumerableCsvPaths = ClusterSharedVolume.GetAllCSVsFromSystemVolume();
				// Any one CSV found is enough; the loop returns on its first item.
				foreach (ClusterSharedVolume csvPath in enumerableCsvPaths)
				{
					return true;
				}
				
				// Otherwise, we are on a machine that is capable of having CSVs, yet we have none.
				return false;
			}
		}
          
		public static bool MachineHasCSVComprehensiveCheck
		{
			get
			{
				if (!MachineHasCSV)
				  return false;
				// A machine with CSVs still fails this check when no Hyper-V VSS writer is
				// present.
				if (!VssFactory.VssApplicationSupport.HasHyperVWriter)
				  return false;
				return true;
			}
		
           
		}
	}
}
