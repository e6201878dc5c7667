using WelmeVio.Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace WelmeVio.Ralledex.Api
{
    /// <summary>
    /// Client of the Ralledex service. Each command goes to the service as one line (the command
    /// switch, the file system it names as fsid=N or location="path", then the options its
    /// attributes give for that command) over a connection of its own; the service answers with
    /// key=value lines and closes. In a listing each file system or image starts at its fsid. The
    /// service's address is the Ralledex ServiceAddress and ServicePort settings.
    /// </summary>
    public class RalledexFS : IRalledexFS
    {
        public RalledexCommandResult Create(string location, IFsAttributes attributes)
        {
            return Send(RalledexCommandNames.Create, Quoted(RalledexAttributeNames.Location, location) + attributes.ToString(RalledexCommandNames.Create));
        }

        public RalledexCommandResult Attach(string location, IFsAttributes attributes)
        {
            return Send(RalledexCommandNames.Attach, Quoted(RalledexAttributeNames.Location, location) + attributes.ToString(RalledexCommandNames.Attach));
        }

        public RalledexCommandResult Detach(IFsId fsId)
        {
            return Send(RalledexCommandNames.Detach, FsIdArgument(fsId));
        }

        public RalledexCommandResult Mount(IFsId fsId, string mountPoint, IFsAttributes attributes)
        {
            return Send(RalledexCommandNames.Mount, FsIdArgument(fsId) + " " + Quoted(RalledexAttributeNames.MountPoint, mountPoint) + attributes.ToString(RalledexCommandNames.Mount));
        }

        public RalledexCommandResult Mount(IFsId fsId, string mountPoint, IFsAttributes attributes, uint mountRevision)
        {
            return Send(RalledexCommandNames.Mount, FsIdArgument(fsId) + " " + Quoted(RalledexAttributeNames.MountPoint, mountPoint) + attributes.ToString(RalledexCommandNames.Mount)
                + string.Format(" {0}={1}", RalledexAttributeNames.LatestRevisionId, mountRevision));
        }

        public RalledexCommandResult Unmount(IFsId fsId)
        {
            return Send(RalledexCommandNames.Unmount, FsIdArgument(fsId));
        }

        public RalledexCommandResult Synchronise(IFsId fsId, string remotePath, SyncInfo syncInfo)
        {
            return Send(RalledexCommandNames.Sync, FsIdArgument(fsId) + " " + Quoted(RalledexAttributeNames.Location, remotePath) + (syncInfo.Create ? " create" : string.Empty));
        }

        public RalledexCommandResult SynchroniseAmazonS3(IFsId fsId, string remotePath, SyncInfo syncInfo)
        {
            var arguments = new StringBuilder(FsIdArgument(fsId) + " " + Quoted(RalledexAttributeNames.Location, remotePath));
            if (syncInfo.Create)
                arguments.Append(" create");
            if (syncInfo.S3Info.HasValue)
            {
                S3Info s3 = syncInfo.S3Info.Value;
                arguments.Append(" " + Quoted("s3endpoint", s3.S3Endpoint) + " " + Quoted("s3name", s3.S3Name) + " " + Quoted("s3credentials", s3.S3Credentials));
            }
            return Send(RalledexCommandNames.S3Sync, arguments.ToString());
        }

        public RalledexCommandResult List(out IList<RalledexFileSystemInfo> fileSystems)
        {
            RalledexCommandResult result = Send(RalledexCommandNames.List, string.Empty);
            fileSystems = result.Successfull ? Entries(result).Select(ToFileSystemInfo).ToList() : new List<RalledexFileSystemInfo>();
            return result;
        }

        public RalledexCommandResult GetFileSystemInfo(IFsId fsId, out RalledexFileSystemInfo fileSystemInfo)
        {
            RalledexCommandResult result = Send(RalledexCommandNames.GetAttributes, FsIdArgument(fsId));
            var entry = result.Successfull ? Entries(result).FirstOrDefault() : null;
            if (entry == null)
            {
                result.Successfull = false;
                fileSystemInfo = new RalledexFileSystemInfo { FsId = new FsId() };
            }
            else
            {
                fileSystemInfo = ToFileSystemInfo(entry);
            }
            return result;
        }

        public RalledexCommandResult Check(IFsId fsId, bool repair, bool full)
        {
            return Send(RalledexCommandNames.Check, FsIdArgument(fsId) + (repair ? " " + RalledexAttributeNames.Repair : string.Empty) + (full ? " " + RalledexAttributeNames.FullCheck : string.Empty));
        }

        public RalledexCommandResult CreateVirtualDiskImage(IFsId fsId, IVdAttributes attributes)
        {
            return SendImageCommand(RalledexCommandNames.CreateVDImage, fsId, attributes);
        }

        public RalledexCommandResult DeleteVirtualDiskImage(IFsId fsId, IVdAttributes attributes)
        {
            return SendImageCommand(RalledexCommandNames.DeleteVDImage, fsId, attributes);
        }

        public RalledexCommandResult ConnectVirtualDiskImage(IFsId fsId, IVdAttributes attributes)
        {
            return SendImageCommand(RalledexCommandNames.ConnectVDImage, fsId, attributes);
        }

        public RalledexCommandResult DisconnectVirtualDiskImage(IFsId fsId, IVdAttributes attributes)
        {
            return SendImageCommand(RalledexCommandNames.DisconnectVDImage, fsId, attributes);
        }

        public RalledexCommandResult ListVirtualDiskImages(IFsId fsId, out IList<IVdImageInfo> vdImages, Func<IVdImageInfo, bool> predicate)
        {
            RalledexCommandResult result = Send(RalledexCommandNames.ListVDImages, FsIdArgument(fsId));
            vdImages = result.Successfull ? Entries(result).Select(ToVdImageInfo).Where(predicate).ToList() : new List<IVdImageInfo>();
            return result;
        }

        public RalledexCommandResult ListVirtualDiskImages(out IList<IVdImageInfo> vdImages)
        {
            RalledexCommandResult result = Send(RalledexCommandNames.ListVDImages, string.Empty);
            vdImages = result.Successfull ? Entries(result).Select(ToVdImageInfo).ToList() : new List<IVdImageInfo>();
            return result;
        }

        public RalledexCommandResult ReloadConfiguration()
        {
            return Send(RalledexCommandNames.UpdateRalledexConfigParameters, string.Empty);
        }

        public RalledexCommandResult GetLicenseInformation()
        {
            return Send(RalledexCommandNames.GetLicenseInfo, string.Empty);
        }

        public RalledexCommandResult GetVersion()
        {
            return Send(RalledexCommandNames.GetVersion, string.Empty);
        }

        public RalledexCommandResult StopService()
        {
            return Send(RalledexCommandNames.StopRalledexService, string.Empty);
        }

        RalledexCommandResult SendImageCommand(string command, IFsId fsId, IVdAttributes attributes)
        {
            return Send(command, FsIdArgument(fsId) + " " + Quoted(RalledexAttributeNames.VdImageName, attributes.Name) + attributes.ToString(command));
        }

        /// <summary>
        /// A service that can't be reached answers as a service that is not running (error -17),
        /// with the exception kept.
        /// </summary>
        RalledexCommandResult Send(string command, string arguments)
        {
            RalledexCommandResult result;
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(ConfigHelper.GetProperty("Ralledex", "ServiceAddress", "127.0.0.1"), ConfigHelper.GetPropertyAsInt("Ralledex", "ServicePort", 7755));
                    using (NetworkStream stream = client.GetStream())
                    using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        writer.Write((command + " " + arguments.Trim()).Trim() + "\n");
                        writer.Flush();
                        result = new RalledexCommandResult(reader.ReadToEnd());
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is IOException)
            {
                result = new RalledexCommandResult(string.Format("{0}=-17\n", RalledexAttributeNames.Error)) { Exception = e };
            }
            result.CommandName = command;
            result.UpdateFsId();
            return result;
        }

        static string FsIdArgument(IFsId fsId)
        {
            return fsId.Id != FsId.InvalidId ? string.Format("{0}={1}", RalledexAttributeNames.FSID, fsId.Id) : Quoted(RalledexAttributeNames.Location, fsId.Location);
        }

        static string Quoted(string name, string value)
        {
            return string.Format("{0}=\"{1}\"", name, value);
        }

        /// <summary>
        /// The values of a reply, one dictionary for each file system or image, each starting at
        /// its fsid.
        /// </summary>
        static IEnumerable<Dictionary<string, string>> Entries(RalledexCommandResult result)
        {
            Dictionary<string, string> entry = null;
            foreach (var value in result.ResultValues)
            {
                if (value.Key.Equals(RalledexAttributeNames.FSID, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (entry != null)
                        yield return entry;
                    entry = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                }
                if (entry != null)
                    entry[value.Key] = value.Value;
            }
            if (entry != null)
                yield return entry;
        }

        static IFsId ToFsId(Dictionary<string, string> entry)
        {
            return new FsId(Int(entry, RalledexAttributeNames.FSID)) { Location = Text(entry, RalledexAttributeNames.Location), MountPoint = Text(entry, RalledexAttributeNames.MountPoint) };
        }

        static RalledexFileSystemInfo ToFileSystemInfo(Dictionary<string, string> entry)
        {
            return new RalledexFileSystemInfo
            {
                FsId = ToFsId(entry),
                Type = Enum<FileSystemType>(entry, RalledexAttributeNames.Type),
                DeduplicationMode = Enum<DeduplicationMode>(entry, RalledexAttributeNames.DeduplicationMode),
                StaticBlockSize = (uint)ULong(entry, RalledexAttributeNames.StaticBlockSize),
                FingerpringMode = Enum<FingerprintingMode>(entry, RalledexAttributeNames.FingerpringMode),
                Compression = Enum<Compression>(entry, RalledexAttributeNames.Compression),
                Encryption = Enum<Encryption>(entry, RalledexAttributeNames.Encryption),
                MinSegmentsPerClusterFile = (uint)ULong(entry, RalledexAttributeNames.MinSegmentsPerClusterFile),
                MaxSegmentsPerClusterFile = (uint)ULong(entry, RalledexAttributeNames.MaxSegmentsPerClusterFile),
                SegmentsPerClusterThreshold = (uint)ULong(entry, RalledexAttributeNames.SegmentsPerClusterThreshold),
                ChunksPerClusterThreshold = (uint)ULong(entry, RalledexAttributeNames.ChunksPerClusterThreshold),
                LogicalQuota = ULong(entry, RalledexAttributeNames.LogicalQuota),
                LogicalSize = ULong(entry, RalledexAttributeNames.LogicalSize),
                PhysicalSize = ULong(entry, RalledexAttributeNames.PhysicalSize),
                Password = Text(entry, RalledexAttributeNames.Password),
                HealthState = Enum<HealthState>(entry, RalledexAttributeNames.FileSystemStatus),
                MountState = string.IsNullOrEmpty(Text(entry, RalledexAttributeNames.MountPoint)) ? MountState.NotMounted : MountState.Mounted,
                SynchronisationProgress = Int(entry, RalledexAttributeNames.SynchronisationProgress),
                LowMemoryMode = Enum<LowMemoryMode>(entry, RalledexAttributeNames.LowMemory),
                MaxIndexSize = (uint)ULong(entry, RalledexAttributeNames.MaxIndexSize),
                LatestRevisionId = Int(entry, RalledexAttributeNames.LatestRevisionId),
                OldestRevisionId = Int(entry, RalledexAttributeNames.OldestRevisionId),
                ActiveRevisionId = Int(entry, RalledexAttributeNames.ActiveRevisionId),
                AcecssMode = Enum<AccessMode>(entry, RalledexAttributeNames.AccessMode),
                OperationProgressInfo = new OperationProgressInfo
                {
                    OperationId = (uint)ULong(entry, RalledexAttributeNames.CheckOperationId),
                    OperationStage = (uint)ULong(entry, RalledexAttributeNames.CheckOpearionStage),
                    TotalOperationStages = (uint)ULong(entry, RalledexAttributeNames.TotalCheckOpearionStages),
                    OperationProgress = ULong(entry, RalledexAttributeNames.CheckOpearionStageProgress),
                    OperationProgressIsPercentage = Text(entry, RalledexAttributeNames.CheckOpearionStageProgressIsPercentage) == "1"
                }
            };
        }

        static IVdImageInfo ToVdImageInfo(Dictionary<string, string> entry)
        {
            return new VdImageInfo
            {
                FsId = ToFsId(entry),
                Name = Text(entry, RalledexAttributeNames.VdImageName),
                Capacity = ULong(entry, RalledexAttributeNames.VdCapacity),
                SectorSize = Enum<VdSectorSize>(entry, RalledexAttributeNames.SectorSize),
                IsConnected = Text(entry, RalledexAttributeNames.VdConnected) == "1",
                AccessMode = Enum<AccessMode>(entry, RalledexAttributeNames.AccessMode),
                IsRemovable = Text(entry, RalledexAttributeNames.VdRemovable) == "1",
                WindowsDiskName = Text(entry, RalledexAttributeNames.VdWindowsDiskName),
                VolumeId = Text(entry, RalledexAttributeNames.VdVolumeId)
            };
        }

        static string Text(Dictionary<string, string> entry, string name)
        {
            string value;
            return entry.TryGetValue(name, out value) ? value.Trim('"') : string.Empty;
        }

        static int Int(Dictionary<string, string> entry, string name)
        {
            int value;
            return int.TryParse(Text(entry, name), out value) ? value : FsId.InvalidId;
        }

        static ulong ULong(Dictionary<string, string> entry, string name)
        {
            ulong value;
            ulong.TryParse(Text(entry, name), out value);
            return value;
        }

        static TEnum Enum<TEnum>(Dictionary<string, string> entry, string name) where TEnum : struct
        {
            TEnum value;
            Text(entry, name).RalledexStringToEnum(out value);
            return value;
        }
    }
}
