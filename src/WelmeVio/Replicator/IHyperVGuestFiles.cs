/*
 * Gives file lists per guest, plus files created while a backup ran, overall or per guest.
 */
using System.Collections.Generic;

namespace WelmeVio.Replicator
{
    public interface IHyperVGuestFiles
    {
        IEnumerable<string> GetGuestFiles(string guestId);

        IEnumerable<string> AllFilesCreatedDuringBackup { get; }

        IEnumerable<string> GetGuestFilesCreatedDuringBackup(string guestId);
    }
}
