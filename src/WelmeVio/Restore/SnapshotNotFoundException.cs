using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using WelmeVio.Globalization;
using WelmeVio.Traverser;

namespace WelmeVio.Restore
{
	[Serializable]
	public class SnapshotNotFoundException : RestoreException
	{
		#region Localized String

		[LocalizedSetting]
		[LocalizedSettingVerification(1, new string[] { })]
		static string lsVssSnapshotNotFound = "Backup (VSS snapshot) not found {0}.";

		[LocalizedSetting]
		[LocalizedSettingVerification(2, new string[] { })]
		static string lsSnapshotsFound = "There are {0} snapshots on {1}.";

		[LocalizedSetting] static string lsNoneOfThem = "None of them is associated with the backup to be restored.";

		#endregion Localized String

		static SnapshotNotFoundException()
		{
			LocalizedSettings.Load(typeof(SnapshotNotFoundException));
		}

		private Guid? snapshotId;
		string volume;

		public SnapshotNotFoundException(Guid? snapshotId, Path volume)
		{
			this.snapshotId = snapshotId;
			// A null or empty volume leaves the field null, and Message then skips the snapshot
			// listing.
			if (volume != null && !volume.IsEmpty)
			{
				this.volume = volume.LogicalPath;
			}
		}

		///<summary>
		///Initializes a new instance of the <see cref="SnapshotNotFoundException"></see> class with serialized data.
		///</summary>
		///<param name="info"> The <see cref="SerializationInfo"></see>  that holds the serialized object data about the exception being thrown.</param>
		///<param name="context">The <see cref="StreamingContext"></see>  that contains contextual information about the source or destination.</param>
		///<exception cref="ArgumentNullException">The <paramref name="info">info</paramref> parameter is null.</exception>
		///<exception cref="SerializationException">The class name is null or <see cref="Exception.HResult"></see>  is zero (0).</exception>
		public SnapshotNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		public override string Message
		{
			get
			{
				// An unknown snapshot id leaves the placeholder empty rather than throwing.
				string result = String.Format(lsVssSnapshotNotFound, snapshotId.HasValue ? snapshotId.Value.ToString() : string.Empty);
				// The volume is kept as a string and re-parsed here, so the snapshot list is read
				// when the message is built, not when the exception is thrown.
				if (!string.IsNullOrWhiteSpace(volume))
				{
					try
					{
						Path volumePath = Path.FromString(volume);

						VolumeVssSnapshots vss = new VolumeVssSnapshots(volumePath);

						Guid[] snapshotIDs = vss.GetVssSnapshotIDs();

						result += " " + String.Format(lsSnapshotsFound, snapshotIDs.Length, volumePath.LogicalPath);

						// The extra sentence is added only when snapshots exist, an id is known
						// and none of them matches that id.
						if (snapshotIDs.Length != 0 && snapshotId.HasValue && !snapshotIDs.Any(guid => guid == snapshotId.Value))
							result += "  " + lsNoneOfThem;
					}
					catch { }
				}
				return result;
			}
		}							

		public Guid? SnapshotId
		{
			get { return snapshotId; }
		}
	}
}
