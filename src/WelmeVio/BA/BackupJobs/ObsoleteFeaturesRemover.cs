/*
 * Records the jobs whose obsolete features, system state, system state selections and FTP
 * destinations, were removed, so they can be listed to the user later. The name lists are
 * persisted through the settings base and reached through a lazily loaded shared instance. Two
 * static helpers act on job sequences: one clears the system-state selection flag, and one picks
 * out jobs with an FTP destination.
 */
using System;
using System.Linq;
using WelmeVio.Functional;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace WelmeVio.BA.BackupJobs
{
	public interface IListObsoleteFeaturesRemoved
	{
		bool AnythingToShow { get; }
		List<string> RemovedSystemStateJobNames { get; }
		List<string> RemovedSystemStateSelectionJobNames { get; }
		List<string> RemovedFtpJobNames { get; }
	}


	[ClassSetting(ClassSectionType.Serialized)]
	[Serializable]
	public class ObsoleteFeaturesRemover : SettingsBase, IListObsoleteFeaturesRemoved
	{
		public bool AnythingToShow
		{
			get
			{
				// True when any of the three lists has at least one name.
				return removedSystemStateJobNames.Any() || removedSystemStateSelectionJobNames.Any() || removedFtpJobNames.Any();
			}
		}

		public void Clear()
		{
			removedSystemStateJobNames = new string[0];
			removedSystemStateSelectionJobNames = new string[0];
			removedFtpJobNames = new string[0];
		}

		public void AddRemovedSystemStateJobName(string name)
		{
			// Distinct removes a name that is already listed, so adding the same job twice keeps
			// one entry.
			removedSystemStateJobNames = Enumerable<string>.Cons(name, removedSystemStateJobNames).Distinct().ToArray();
		}

		public void AddRemovedSystemStateSelectionsJobName(string name)
		{
			removedSystemStateSelectionJobNames = Enumerable<string>.Cons(name, removedSystemStateSelectionJobNames).Distinct().ToArray();
		}

		public void AddRemovedFtpJobName(string name)
		{
			removedFtpJobNames = Enumerable<string>.Cons(name, removedFtpJobNames).Distinct().ToArray();
		}

		[Setting]
		private string[] removedSystemStateJobNames = new string[0];

		[Setting]
		private string[] removedSystemStateSelectionJobNames = new string[0];

		[Setting]
		private string[] removedFtpJobNames = new string[0];

		public List<string> RemovedSystemStateJobNames
		{
			get
			{
				// A new list is returned each time, so changing it leaves the stored array as it
				// was.
				return new List<string>(removedSystemStateJobNames);
			}
		}

		public List<string> RemovedSystemStateSelectionJobNames
		{
			get
			{
				return new List<string>(removedSystemStateSelectionJobNames);
			}
		}

		public List<string> RemovedFtpJobNames
		{
			get
			{
				return new List<string>(removedFtpJobNames);
			}
		}

		public static IEnumerable<BackupJob> RemoveSystemStateSelections(IEnumerable<BackupJob> jobs)
		{
			// SelectMany is deferred, so no job is changed until the result is enumerated, and it
			// is changed again each time the result is enumerated.
			return jobs.SelectMany(job => RemoveSystemStateSelectionsFromJob(job));
		}

		private static Maybe<BackupJob> RemoveSystemStateSelectionsFromJob(BackupJob job)
		{
			var systemInfoCollection = job.Selections as ISystemSelectionsCollection;

			// Only jobs whose selections implement ISystemSelectionsCollection, have
			// SystemSelections set and have SystemState on are changed. The flag is cleared on the
			// job itself.
			if (systemInfoCollection != null && systemInfoCollection.SystemSelections != null && systemInfoCollection.SystemSelections.SystemState) {
				systemInfoCollection.SystemSelections.SystemState = false;
				return job;
			}
			else {
				// Other jobs give a Maybe built from null, and SelectMany flattens it along with
				// the rest.
				return (BackupJob)null;
			}
		}

		public static IEnumerable<BackupJob> RemoveFTPDestinations(IEnumerable<BackupJob> jobs)
		{
			// Returns only the jobs whose destination is an FTPServer and leaves the sequence
			// unchanged. Like the method above, it is deferred.
			return jobs.Where(job => job.Destination is FTPServer);
		}

		public static ObsoleteFeaturesRemover Instance
		{
			get
			{
				// The first access creates the instance and loads its stored lists; later accesses
				// return the same object. The result of the load is not checked.
				if (instance == null) {
					instance = new ObsoleteFeaturesRemover();
					instance.LoadSettings();
				}
				return instance;
			}
		}

		[NonSetting]
		private static ObsoleteFeaturesRemover instance = null;

		public void Save()
		{
			SaveSettings();
		}

		public ObsoleteFeaturesRemover()
		{
		}

		public ObsoleteFeaturesRemover(SerializationInfo info, StreamingContext context) : base( info, context )
		{
		}
	}
}
