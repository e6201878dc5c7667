/*
 * Options for a virtual disk image command: name, size, removability, sector size, read-only and
 * forced-disconnect flags.
 */
using System.ComponentModel;

namespace WelmeVio.Ralledex.Api
{
    public interface IVdAttributes
    {
        string Name { get; set; }

        ulong? VDiskSize { get; set; }

        VdRemovable? Removable { get; set; }

        VdSectorSize? SectorSize { get; set; }

        bool ReadOnly { get; set; }

        bool ForceDisconnect { get; set; }

        string ToString(string context);


    }
}
