/*
 * Extension helpers that read the seeding state of a backup job's destination and return false or
 * null when any link is missing. GetSeeding casts the destination to ICanBeSeeded,
 * GetSeedingProgress narrows that to SeedingProgress, and the stage checks compare its Stage.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Text;

namespace WelmeVio.BA.CloudCity.Destinations
{
  public static class SeedingExtensions
  {
    /// <summary>
    /// True only for a suspended job whose seeding stage is ReadyToShipDrive.
    /// </summary>
    public static bool SuspendedBecauseSeedingToCloud(this BackupJob job)
    {
      if (job == null)
        return false;

      if (!job.Suspended)
        return false;

      return IsSeedingStageEqualTo(job, SeedingStage.ReadyToShipDrive);
    }

    public static bool SeedingToCloudInitiated(this BackupJob job)
    {
      return IsSeedingStageEqualTo(job, SeedingStage.Initiated);
    }

    private static bool IsSeedingStageEqualTo(BackupJob job, SeedingStage stage)
    {
      var seeding = job?.Destination?.GetSeeding();
      if (seeding == null)
        return false;

      return seeding.Stage == stage;
    }

    public static CloudDestinationBase GetCloudDestination(this BackupJob job)
    {
      return job?.Destination as CloudDestinationBase;
    }

    public static ISeedingProgress GetSeeding(this BackupDestination cloudDestination)
    {
      return (cloudDestination as ICanBeSeeded)?.Seeding;
    }

    public static SeedingProgress GetSeedingProgress(this BackupDestination cloudDestination)
    {
      return cloudDestination.GetSeeding() as SeedingProgress;
    }

    /// <summary>
    /// The stage match alone is not enough; a drive must also be recorded.
    /// </summary>
    public static bool IsSeedingToDrive(this SeedingProgress seedingProgress)
    {
      return (seedingProgress != null &&
              seedingProgress.Stage == SeedingStage.ReadyToSeedToDrive &&
              !seedingProgress.Drive.IsNullOrEmpty());
    }
  }
}
