/*
 * Collects the file, VSS and Exchange mailbox selections used to restore from one file catalogue,
 * together with that catalogue's traverser. The collection constructor keeps the last selection of
 * each kind it finds. When a system selection asks for system state, the constructor wraps the VSS
 * selections so they include it. GetTaskSelections turns selections into the path list a restore
 * task works on. That list is every directory of the catalogue when there are no file selections
 * or VSS has active selections; otherwise it is the file selections with nested paths left out.
 */
using System.Collections.Generic;
using WelmeVio.Functional;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.FileCatalogue;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.Restore
{
    public class RestoreSelections
    {
        FileCatalogueTraverser traverser;
        /// <summary>
        /// These defaults give each kind of selection a value even when the source collection holds
        /// none of that kind.
        /// </summary>
        ITraverserSelections fileTraverserSelections = new WelmeVio.BA.BackupSelections.FileSelections();
        IVssBackupSelections vssSelections = new VssSelections();
        ExchangeMailboxSelections mailboxSelections = new ExchangeMailboxSelections();
        public RestoreSelections (FileCatalogueTraverser traverser, SelectionsCollection selections)
        {
            this.traverser = traverser;
            foreach (BackupSelectionsBase selection in selections.GetSelections(typeof(WelmeVio.BA.BackupSelections.FileSelections)))
            {
                // Each match overwrites the one before, so the last file selection in the
                // collection wins.
                this.fileTraverserSelections = (WelmeVio.BA.BackupSelections.FileSelections)selection;
            }
            foreach (BackupSelectionsBase selection in selections.GetSelections(typeof(IVssBackupSelections)))
            {
                this.vssSelections = (IVssBackupSelections)selection;
            }
            foreach (BackupSelectionsBase selection in selections.GetSelections(typeof(SystemSelections)))
            {
                // Wraps whatever VSS selections the previous loop left, so it has to run after
                // that loop; a second system selection with system state wraps the wrapper again.
                if (((SystemSelections)selection).SystemState) this.vssSelections = new VssSelectionsSelectSystemState(vssSelections);
            }
            foreach (BackupSelectionsBase selection in selections.GetSelections(typeof(ExchangeMailboxSelections)))
            {
                this.mailboxSelections = (ExchangeMailboxSelections)selection;
            }
        }
        public RestoreSelections(FileCatalogueTraverser traverser, ITraverserSelections selections)
        {
            // Only file selections are given here; the VSS and mailbox selections keep their empty
            // defaults.
            this.fileTraverserSelections = selections;
            this.traverser = traverser;
        }

        public FileCatalogueTraverser Traverser { get => traverser; set => traverser = value; }

        /// <summary>
        /// Where the backup of the selected catalogue lies.
        /// </summary>
        public BackupLocationInfo BackupLocationInfo { get => traverser.FileCatalogue.BackupLocationInfo; }

        /// <summary>
        /// The same selections for a backup embedded in this one (a cluster shared volume's); the
        /// caller sets the embedded catalogue's traverser.
        /// </summary>
        public RestoreSelections GetSelectionsOnCSV()
        {
            // The new instance shares the same selection objects rather than copies of them, so
            // changes made through either instance are seen by both.
            var selectionsOnCSV = new RestoreSelections(traverser, fileTraverserSelections);
            selectionsOnCSV.vssSelections = vssSelections;
            selectionsOnCSV.mailboxSelections = mailboxSelections;
            return selectionsOnCSV;
        }

        public ITraverserSelections FileTraverserSelections { get => fileTraverserSelections; set => fileTraverserSelections = value; }
        public IVssBackupSelections VssSelections { get => vssSelections; set => vssSelections = value; }
        public ExchangeMailboxSelections MailboxSelections { get => mailboxSelections; set => mailboxSelections = value; }

        public List<IPathSelection> GetPathSelections()
        {
            return GetTaskSelections(this.FileTraverserSelections, this.VssSelections, this.Traverser);
        }
        public static List<IPathSelection> GetTaskSelections(Maybe<IPathSelections> fileSelections, IVssBackupSelections vssSelections, FileCatalogueTraverser catalogueTraverser)
        {
            List<IPathSelection> selectionsToBackup = new List<IPathSelection>();

            // Active VSS selections override the file selections: the file choices are then
            // ignored, and every directory path of the catalogue is selected.
            if (fileSelections.IsEmpty || vssSelections.HasActiveSelections) // no file selections or files and vss are selected
            {
                foreach (var path in ((Traverser.Traverser)catalogueTraverser).GetDirectoryPaths())
                {

                    selectionsToBackup.Add(new PathSelection(true, true, path));
                }
                return selectionsToBackup;

            }
            foreach (IPathSelections traverser in fileSelections)
            {
                foreach (IPathSelection pSelection in traverser)
                {
                    bool add = true;
                    // Each path is compared only with paths already kept, so order matters. A
                    // child path listed after its parent can be dropped, but a child listed before
                    // its parent is kept when the parent arrives.
                    foreach (var selection in selectionsToBackup) // check if the path has already been selected
                    {
                        if (pSelection.Path.IsSubPath(selection.Path)) //path is already a subpath of an existing selection
                        {
                            add = false;
                            break;
                        }

                    }
                    if (add)
                        selectionsToBackup.Add(pSelection);
                }
            }
            return selectionsToBackup;

        }

        public static List<IPathSelection> GetTaskSelections(ITraverserSelections fileSelections, IVssBackupSelections vssSelections, FileCatalogueTraverser catalogueTraverser)
        {
            // Wraps the given selections in Maybe.Just and takes the same path as the Maybe
            // overload.
            return GetTaskSelections(Maybe<IPathSelections>.Just(new PathSelections(fileSelections)), vssSelections, catalogueTraverser);

        }

        public static List<IPathSelection> GetTaskSelections(SelectionsCollection selections, FileCatalogueTraverser catalogeTraverser)
        {

            ITraverserSelections fileTraverserSelections = new WelmeVio.Traverser.BackupSelections.FileSelections();
            IVssBackupSelections vssSelections = new VssSelections();
            ExchangeMailboxSelections mailboxSelections = new ExchangeMailboxSelections();

            // Keeps the last ITraverserSelections and the last IVssSelections match in the
            // collection; unlike the constructor, this does not wrap the VSS selections for system
            // state.
            foreach (BackupSelectionsBase selection in selections.GetSelections(typeof(ITraverserSelections)))
            {
                fileTraverserSelections = (ITraverserSelections)selection;
            }
            foreach (BackupSelectionsBase selection in selections.GetSelections(typeof(IVssSelections)))
            {
                vssSelections = (IVssBackupSelections)selection;
            }
            foreach (BackupSelectionsBase selection in selections.GetSelections(typeof(ExchangeMailboxSelections)))
            {
                mailboxSelections = (ExchangeMailboxSelections)selection;
            }
            return GetTaskSelections(fileTraverserSelections, vssSelections, catalogeTraverser);
        }
    }
}
