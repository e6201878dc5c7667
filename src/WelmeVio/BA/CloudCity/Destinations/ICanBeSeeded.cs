/*
 * Read-only contracts a seedable destination exposes: its seeding progress (an Id and a stage), a
 * backup mode, and a promotion flag.
 */
namespace WelmeVio.BA.CloudCity.Destinations
{
    using WelmeVio.Cloud;
    using System;

    public interface ICanBeSeeded
    {
        ISeedingProgress Seeding { get; }

        LocalDirectoryBackupMode LocalDirectoryBackupModeForSeeding { get; }

        bool PromoteSeedingForThisDestination { get; }
    }

    public interface ISeedingProgress
    {
        Guid Id { get; }

        SeedingStage Stage { get; }
    }
}
