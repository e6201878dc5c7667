/*
 * Works out where a backup lives. It takes the destination's own path, picked by which destination
 * interface the object implements. When a backup label is present, that path is extended with the
 * label.
 */
using WelmeVio.Functional;
using WelmeVio.Traverser;

namespace WelmeVio.FileCatalogue
{
    public class BackupLocationInfo
    {
        /// <summary>
        /// Optional label; when present, the destination path is constructed with it as an extra
        /// component.
        /// </summary>
        private Maybe<Traverser.Path.Component> backupLabel;

        public BackupLocationInfo(FileCatalogue.MediumType mediumType, Maybe<Traverser.Path.Component> backupLabel, IBackupDestinationForFileCatalogues backupDestination)
        {
            BackupDestination = backupDestination;
            this.backupLabel = backupLabel;
            MediumType = mediumType;
        }

        public IBackupDestinationForFileCatalogues BackupDestination { get; set;}

        public FileCatalogue.MediumType MediumType { get;}

        private Maybe<ICygwinPath> GetBackupDestinationPath()
        {
            // The remote path is checked first, so a destination implementing both interfaces
            // yields its remote path.
            if (BackupDestination is IBackupDestinationWithRemotePath bdwrp)
            {
                return Maybe<ICygwinPath>.Just(bdwrp.RemotePath);
            }
            if (BackupDestination is IBackupDestinationWithDestinationPath bdwdp)
            {
                return Maybe<ICygwinPath>.Just(Traverser.Path.FromString(bdwdp.DestinationPath));
            }

            return Maybe<ICygwinPath>.Nothing;
        }

        public Maybe<ICygwinPath> Path
        {
            get
            {
                // Each Maybe is enumerated as zero or one value. With a destination path and a
                // label, the result is that path constructed with the label. Without a label it is
                // the bare destination path, and Nothing when the destination exposes no path at
                // all.
                foreach (var path in GetBackupDestinationPath())
                {
                    foreach (var label in backupLabel)
                    {
                        return Maybe<ICygwinPath>.Just(path.Construct(label));
                    }
                    return Maybe<ICygwinPath>.Just(path);
                }
                return Maybe<ICygwinPath>.Nothing;
            }
        }
    }
}
