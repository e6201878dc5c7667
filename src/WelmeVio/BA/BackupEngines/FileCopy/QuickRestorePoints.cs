using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeVio.HelperApplications;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupEngines.FileCopy
{
	/// <summary>
	/// Why a quick restore point could not be made for a guest.
	/// </summary>
	public enum QuickRestorePointsError
	{
		/// <summary>The guest's virtual disk was not copied to the destination.</summary>
		ParentForDifferencingVHDxIsMissing,
		/// <summary>The guest has no virtual disk among its files.</summary>
		ParentForDifferencingVHDxIMissing,
		/// <summary>The guest's disk is a VHD; differencing disks are made of VHDX disks only.</summary>
		ParentForDifferencingVHDxIsNotVHDx,
		/// <summary>The copied disk could not be the parent of a differencing disk.</summary>
		ParentForDifferencingVHDxIsInvalid,
	}

	/// <summary>
	/// Quick restore points of the cluster shared volume guests of a file copy: beside each
	/// guest's copied VHDX disk, a differencing disk with the copy as its parent, so the guest can
	/// be started from the backup while the copy itself stays unchanged.
	/// </summary>
	public class QuickRestorePoints
	{
		public const string QuickRestoreFolder = "QuickRestorePoints";

		private readonly Path targetPath;
		private readonly Func<Path, Path> getDestinationPath;
		private readonly Dictionary<QuickRestorePointsError, string> errors = new Dictionary<QuickRestorePointsError, string>();

		public QuickRestorePoints(Path targetPath, Func<Path, Path> getDestinationPath)
		{
			this.targetPath = targetPath;
			this.getDestinationPath = getDestinationPath;
		}

		/// <summary>
		/// The problems met, each with the guests and disks it concerns.
		/// </summary>
		public Dictionary<QuickRestorePointsError, string> Errors
		{
			get { return errors; }
		}

		/// <summary>
		/// Makes the restore points of the guests (guest name, the guest's files); false when any
		/// guest could not have one.
		/// </summary>
		public bool CreateRestorePoints(IEnumerable<KeyValuePair<string, IEnumerable<Path>>> guestFiles)
		{
			bool result = true;
			foreach (KeyValuePair<string, IEnumerable<Path>> guest in guestFiles)
			{
				List<Path> disks = guest.Value.Where(f => IsVirtualDisk(f)).ToList();
				if (disks.Count == 0)
				{
					result = AddError(QuickRestorePointsError.ParentForDifferencingVHDxIMissing, guest.Key);
					continue;
				}
				foreach (Path disk in disks)
				{
					Path parent = getDestinationPath(disk);
					if (!File.Exists(parent.LogicalPath))
						result = AddError(QuickRestorePointsError.ParentForDifferencingVHDxIsMissing, guest.Key + ": " + parent.LogicalPath);
					else if (!String.Equals(System.IO.Path.GetExtension(disk.LogicalPath), ".vhdx", StringComparison.OrdinalIgnoreCase))
						result = AddError(QuickRestorePointsError.ParentForDifferencingVHDxIsNotVHDx, guest.Key + ": " + parent.LogicalPath);
					else
					{
						string childDirectory = System.IO.Path.Combine(targetPath.LogicalPath, QuickRestoreFolder, guest.Key);
						string child = System.IO.Path.Combine(childDirectory, disk.FileName.Name);
						try
						{
							Directory.CreateDirectory(childDirectory);
							if (File.Exists(child))
								File.Delete(child);
							DiskPart.CreateDifferencingVDisk(child, parent.LogicalPath);
						}
						catch (Exception e)
						{
							result = AddError(QuickRestorePointsError.ParentForDifferencingVHDxIsInvalid, guest.Key + ": " + parent.LogicalPath + ": " + e.Message);
						}
					}
				}
			}
			return result;
		}

		private static bool IsVirtualDisk(Path file)
		{
			string extension = System.IO.Path.GetExtension(file.LogicalPath);
			return String.Equals(extension, ".vhdx", StringComparison.OrdinalIgnoreCase) || String.Equals(extension, ".vhd", StringComparison.OrdinalIgnoreCase);
		}

		private bool AddError(QuickRestorePointsError error, string detail)
		{
			string existingDetail;
			errors[error] = errors.TryGetValue(error, out existingDetail) ? existingDetail + Environment.NewLine + detail : detail;
			return false;
		}
	}
}
