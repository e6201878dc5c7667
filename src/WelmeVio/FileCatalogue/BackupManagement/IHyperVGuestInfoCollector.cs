/*
 * Contract for working out, from a guest id and Hyper-V VSS metadata XML, the virtual disks in
 * use, returned as nested string lists.
 */
using System.Collections.Generic;

namespace WelmeVio.FileCatalogue.BackupManagement
{
    public interface IHyperVGuestInfoCollector
    {
        List<List<string>> DetectVirtualDisksWhichAreUsed(string guestId, string vssMetadataXMLForHyperV);
    }
}
