/*
 * Service-layer wrapper for partition mountables: the base class handles mounting and the task id,
 * and this adds forwarding of partition index, size and volume name to the wrapped object.
 */
using System;
using WelmeVio.VSSInterop;
using WelmeVio.Traverser;

using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.Logging;
using WelmeVio.Globalization;
using WelmeVio.Commands.Remoting;
using WelmeVio.Replicator;
using WelmeVio.Core;

namespace MountToolLib.Providers.Mountable
{
  [Serializable]
  [ClassSetting(ClassSectionType.Volatile | ClassSectionType.Configuration | ClassSectionType.State)]
  public class ServiceMountablePartition : ServiceMountableBase, IMountablePartition
  {
    public ServiceMountablePartition( IMountablePartition inner, IMountableTaskId mountableTaskId )
      : base( inner, mountableTaskId )
    { }

    public ServiceMountablePartition(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    #region IMountablePartition Members

    /// <summary>
    /// Re-cast on every access, so the properties below follow any replacement made by a handled
    /// mount or unmount request.
    /// </summary>
    protected IMountablePartition Inner
    {
      get { return inner as IMountablePartition; }
    }

    public uint PartitionIndex 
    { 
      get { return this.Inner.PartitionIndex; }
    }

    public ulong Size
    {
      get { return this.Inner.Size; }
    }

    public string VolumeName
    {
      get { return this.Inner.VolumeName; }
    }

    #endregion
  }
}
