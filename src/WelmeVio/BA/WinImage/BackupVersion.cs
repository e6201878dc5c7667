using System;

namespace WelmeVio.BA.WinImage
{
	/// <summary>
	/// A backup version as listed by wbadmin. Equality and the hash use only VersionID and Label,
	/// so the time, target and snapshot fields are ignored.
	/// </summary>
	[Serializable]
	public class BackupVersion : IEquatable<BackupVersion>
	{
		public readonly string BackupTime;           //i.e. "Wed 17/11/2010 12:15 PM"
		public readonly string BackupTarget;         //i.e. "X:"
		public readonly string Label;                //i.e. "My pocket dog is called Jim!"
		public readonly string VersionID;            //i.e. "11/17/2010-02:15"
		public readonly string[] Items;              // Outputted by the new recovery UI version command--just giving it some space here if needed in the future.
		public readonly string CanRecover;           // Optional added data from the new recover UI command.
		public readonly Guid SnapshotID;             // For drive formats that support snapshot mapping rather than UNC paths, use this param instead of target as it persists across restores.

		public BackupVersion(string backupTime, string backupTarget, string label, string versionID)
		{
			BackupTime = backupTime;
			BackupTarget = backupTarget;
			// Label and VersionID are normalised from null to empty, so Equals and GetHashCode
			// never meet null in them.
			Label = String.IsNullOrEmpty(label) == true ? String.Empty : label;
			VersionID = String.IsNullOrEmpty(versionID) == true ? String.Empty : versionID;
		}

		public BackupVersion(string backupTime, string backupTarget, string label, string versionID, string canRecover, Guid snapshotID)
			: this(backupTime, backupTarget, label, versionID)
		{
			CanRecover = canRecover;
			SnapshotID = snapshotID;
		}


		#region IEquatable<BackupVersion> Members

		/// <summary>
		/// Throws if other is null. The == operator checks for null before it gets here.
		/// </summary>
		public bool Equals(BackupVersion other)
		{
			return (VersionID.Equals(other.VersionID) && Label.Equals(other.Label));
		}

		#endregion

		public override bool Equals(object obj)
		{
			if (obj is BackupVersion) return Equals(obj as BackupVersion);
			else return false;
		}

		public override int GetHashCode()
		{
			// The hash joins the two strings without a separator, so "ab"+"c" and "a"+"bc" hash
			// the same. Equals still tells them apart.
			return (VersionID + Label).GetHashCode();
		}


		public static bool operator ==(BackupVersion a, BackupVersion b)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			// Return true if the fields match:
			return a.Equals(b);
		}

		public static bool operator !=(BackupVersion a, BackupVersion b)
		{
			return !(a == b);
		}
	}
}
