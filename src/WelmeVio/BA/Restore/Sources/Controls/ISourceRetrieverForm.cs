/*
 * Defines a disposable modal form that builds SourceInfo from an original backup destination,
 * accepts preset info, and reports the ResponseType the user chose.
 */
using WelmeVio.FileCatalogue;
using System;
using System.Windows.Forms;

namespace WelmeVio.BA.Restore.Sources.Controls
{
    public interface ISourceRetrieverForm : IDisposable
    {
        SourceInfo GetSourceInfo(IBackupDestinationForFileCatalogues originalDestination);

        void SetSourceInfo(SourceInfo info);

        ResponseType ResultResponse { get; }

        DialogResult ShowDialog(IWin32Window owner);
    }
}
