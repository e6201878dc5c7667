/*
 * Extends the base contract. This Mount has the same parameters as the base Mount, so implementers
 * need one of the two as an explicit implementation. Two path maps and a storage-failure
 * cancellation token are added.
 */
using System.Collections.Generic;
using System.Threading;
using MountToolLib;
using WelmeVio.Traverser;

namespace WelmeVio.Restore
{
    public interface IHaveMountableVHDsEx : IHaveMountableVHDs
    {
        IEnumerable<IMountableDrive> Mount(bool forceMountVHDs);
        IDictionary<Path, Path> GetVHDPaths();
        IDictionary<Path, Path> GetOriginalPaths();
        CancellationToken GetStorageFailureCancellationToken();
    }
}
