/*
 * Serves tree-shaped listings for browsing and selecting items to back up or restore: drives and
 * volumes, live filesystem directories, VSS writer components, and the contents of a file
 * catalogue. Live listings build filesystem traversers per request. Catalogue listings start from
 * a root FileCatalogueTraverser obtained from FileCatalogueHelper and store every directory
 * traverser they visit in FileCatalogueCache, keyed by catalogue id and logical path.
 * GetFromCatalogue can only answer for paths whose traverser an earlier listing has already
 * cached, so GetRootNodesForRestore must be called first. The VSS endpoints all go through
 * GenerateVssNode, using either live metadata or metadata taken from the catalogue. Failures are
 * returned as OperationResult.Error with code -1 and a matching HTTP status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.RecoveryType;
using WelmeVio.BA.Poller;
using WelmeVio.BA.WebAPI.Helpers;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using Path = WelmeVio.Traverser.Path;
using FileInfo = WelmeVio.Traverser.FileInfo;
using VolumeDetails = WelmeVio.BA.WebAPI.Models.VolumeDetails;

namespace WelmeVio.BA.WebAPI.Controllers
{
    public class TreeNodesController : ApiController
    {
        /// <summary>
        /// Format string for the Exchange database error message; {0} receives the catalogue path.
        /// The attributes mark the field for LocalizedSettings.
        /// </summary>
        [LocalizedSetting,LocalizedSettingVerification()]
        private static string lsErrorGettingExchangeDatabasesFromCatalogue = "Error getting Exchange Databases from the catalogue '{0}'";

        static TreeNodesController()
        {
            // A static constructor runs once, before any handler can use the type, so the
            // localized field is loaded before anything formats it.
            LocalizedSettings.Load(typeof(TreeNodesController));
        }

        /// <summary>
        /// Gets the root nodes (drives).
        /// </summary>
        /// <returns></returns>
        [Route("api/v1/TreeNodes", Name = "AllVolumesRoute")]
        public TreeNodes GetRootNodes([FromUri] string backupJobBeingEdited = "")
        {
            // Files is left unset; only volume children are returned. backupJobBeingEdited is
            // passed on as the job to skip, so the job being edited does not mark its own volumes
            // as protected elsewhere.
            return new TreeNodes { Children = GetAllRootNodes(backupJobBeingEdited) };
        }


        [Route("api/v1/TreeNodes/drives", Name = "AllDrivesRoute")]
        [ResponseType(typeof (IEnumerable<Models.DriveInfo>))]
        public IHttpActionResult GetAllDrives()
        {
            try
            {
                // ToList forces the drive enumeration to run inside the try, so enumeration
                // failures are caught below rather than during serialization.
                var allDrives = GetAllDriveInfos().Select(drive => MapperHelper.Map<Models.DriveInfo>(drive)).ToList();
                return Ok(allDrives);
            }
            catch (Exception ex)
            {

                // The client gets only this generic text and a 500 status; the exception detail is
                // written only to the event log.
                var msg = "Error getting drives";
                EventLog.LogError(ErrorLevel.Critical, nameof(TreeNodesController),"", msg, ex);
                return Content(System.Net.HttpStatusCode.InternalServerError, OperationResult.Error(-1,msg,""));
            }
        }



        /// <summary>
        /// Gets the tree node for a file catalogue root.
        /// </summary>
        /// <param name="catalogueId">The catalogue identifier.</param>
        /// <returns></returns>
        [Route("api/v1/catalogue/{catalogueId}/TreeNodes")]
        [ResponseType(typeof (TreeNodes))]
        public IHttpActionResult GetRootNodesForRestore(string catalogueId)
        {
            FileCatalogueTraverser fileCatalogueTraverser;
            WriterMetadataCollection metadata;
            string errorMsg;
            // A non-OK status from the helper is returned to the client unchanged, together with
            // the helper's error message.
            var result = FileCatalogueHelper.GetRootCatalogueTraverser(catalogueId, out fileCatalogueTraverser, out metadata, out errorMsg);
            if (result != HttpStatusCode.OK)
                return Content(result, OperationResult.Error(-1, errorMsg,""));


            var directoryNodes = new List<TreeNode>();

            // Enumerating the root traverser yields its top-level child traversers. Each one
            // becomes a node that carries volume details.
            foreach (var traverser in fileCatalogueTraverser)
            {
                TreeNode directoryNode = GetTreeNode(traverser, catalogueId, metadata);
                // The `as` cast stores null if the child is not a FileCatalogueTraverser. The
                // entry is keyed by LogicalPath, which is what GetFromCatalogue looks up later.
                FileCatalogueCache.Instance.AddOrUpdateTraverser(catalogueId,traverser.GetPath().LogicalPath, traverser as FileCatalogueTraverser);
                directoryNodes.Add(directoryNode);


                // The returned listing is discarded. The call is made only so each root's children
                // are cached, which lets the next level be browsed.
                PopulateFileCatalogueTraverser(traverser, catalogueId);

            }

            return Ok(new TreeNodes
            {
                Children = directoryNodes
            });
        }

        [Route("api/v1/TreeNodes/path/{*key}",Name="TreeNodesByPathRoute")]
        [ResponseType(typeof (TreeNodes))]
        public IHttpActionResult Get(string key)
        {
            // The key is given a trailing separator before parsing, so the same path is built
            // whether or not the caller ended it with one.
            var hostPath = Path.FromString(PathHandler.AddTrailingDirectorySeparator(key));
           
            WelmeVio.Traverser.Traverser traverser = new FilesystemTraverser(hostPath);
            bool isDirectory = traverser.DirectoryExists();
            // FileExists is checked only when the path is not a directory, so a directory is never
            // also treated as a file.
            bool isFile = !isDirectory && traverser.FileExists();

            if (!(isDirectory || isFile))
                return Content(System.Net.HttpStatusCode.NotFound, OperationResult.Error(-1, $"Path '{hostPath.LogicalPath}' not found.", ""));
            

            var fileNodes = new List<TreeNode>();
            var directoryNodes = new List<TreeNode>();

            if (isFile)
            {
                // A file path yields a single file node and no children.
                fileNodes.Add(
                    MapperHelper.Map<TreeNode>(hostPath, Url));
            }
            else
            {
                // DepthBoundedFilter(1) limits enumeration to direct children. Skip(1) drops the
                // first yielded entry, which this code treats as the requested directory rather
                // than as a child.
                traverser = new FilterTraverser(new DepthBoundedFilter(1), traverser);
                foreach (var p in traverser.GetAllFilesAndFoldersAndFileInfos(true).Skip(1))
                {
                    var childPath = p.Key;
                    var fileInfo = p.Value;

                    // Each entry goes into the directory list or the file list depending on its
                    // IsDirectory flag.
                    if (fileInfo.IsDirectory)
                        directoryNodes.Add(MapperHelper.Map<TreeNode>(childPath, Url, fileInfo));
                    else
                        fileNodes.Add(MapperHelper.Map<TreeNode>(childPath, Url, fileInfo));
                }
            }
            var node = new TreeNodes
            {
                Children = directoryNodes,
                Files = fileNodes
            };

            return Ok(node);
        }

        /// <summary>
        /// Gets the tree node for a path on this host.
        /// </summary>
        /// <param name="writerId">The writer ID.</param>
        /// <param name="componentName">Name of the component.</param>
        /// <param name="logicalPath">The logical path.</param>
        /// <returns></returns>
        [Route("api/v1/TreeNodes/vss/writer/{writerId}/component/{componentName}/logicalpath/{*logicalPath?}",Name="VssTreeNodesRoute")]
        [ResponseType(typeof (IEnumerable<TreeNodes>))]
        public IHttpActionResult GetVssNode(string writerId, string componentName = null, string logicalPath = "")
        {
            // Uses the VSS metadata of this host, not metadata from a catalogue.
            var wmc = VssApplicationSupport.MetadataCollection;
            return GenerateVssNode(wmc, writerId, componentName, logicalPath);
        }


        [Route("api/v1/TreeNodes/vss/writer/{writerId}")]
        [ResponseType(typeof (IEnumerable<TreeNodes>))]
        public IHttpActionResult GetVssRootNode(string writerId)
        {
            var wmc = VssApplicationSupport.MetadataCollection;
            // An empty componentName makes GenerateVssNode return the writer's top-level
            // components.
            return GenerateVssNode(wmc, writerId, string.Empty, string.Empty);
        }

        /// <summary>
        /// Gets the tree node for a path on this host.
        /// </summary>
        /// <param name="catalogueId">The catalogue identifier.</param>
        /// <param name="writerId">The writer identifier.</param>
        /// <returns></returns>
        [Route("api/v1/catalogue/{catalogueId}/vss/writer/{writerId}", Name = "VssRootTreeNodesByCatalogueRoute")]
        [ResponseType(typeof (IEnumerable<TreeNodes>))]
        public IHttpActionResult GetVssRootNodeForCatalogue(string catalogueId, string writerId)
        {
            FileCatalogueTraverser fileCatalogueTraverser;
            WriterMetadataCollection metadata;
            string errorMsg;
            var result = FileCatalogueHelper.GetRootCatalogueTraverser(catalogueId, out fileCatalogueTraverser, out metadata, out errorMsg);
            if (result != HttpStatusCode.OK)
                return Content(result, OperationResult.Error(-1, errorMsg,""));

            try
            {
                // The catalogue opened, but it holds no VSS metadata. This is reported as 400, not
                // 404.
                if (metadata == null)
                {
                    var cataloguePath = FileCatalogueHelper.GetCataloguePath(catalogueId);
                    var msg = $"Vss metadata for catalogue '{cataloguePath}' not found.";
                    return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, msg,""));

                }

                // catalogueId is passed through to the node mapping, so the nodes are built in the
                // catalogue's context.
                return GenerateVssNode(metadata, writerId, string.Empty, string.Empty, catalogueId);



            }
            catch (Exception ex)
            {

                var msg = $"Error getting Vss node for catalogue {catalogueId}, writer {writerId}";
                EventLog.LogError(ErrorLevel.Critical, nameof(TreeNodesController),"", msg, ex);
                return Content(System.Net.HttpStatusCode.InternalServerError, OperationResult.Error(-1,msg,""));

            }
        }


        /// <summary>
        /// Gets the tree node for a path on this host.
        /// </summary>
        /// <param name="catalogueId">The catalogue identifier.</param>
        /// <param name="writerId">The writer ID.</param>
        /// <param name="componentName">Name of the component.</param>
        /// <param name="logicalPath">The logical path.</param>
        /// <returns></returns>
        [Route("api/v1/catalogue/{catalogueId}/vss/writer/{writerId}/component/{componentName}/logicalpath/{*logicalPath?}", Name = "VssTreeNodesByCatalogueRoute")]
        [ResponseType(typeof (IEnumerable<TreeNodes>))]
        public IHttpActionResult GetVssNodeForCatalogue(string catalogueId, string writerId, string componentName = null, string logicalPath = "")
        {
            var cataloguePath = FileCatalogueHelper.GetCataloguePath(catalogueId);
            // Before any parsing, the catalogue file must exist on disk. If the id does not
            // resolve, the 404 message may show an empty path.
            if (string.IsNullOrWhiteSpace(cataloguePath) || !File.Exists(cataloguePath))
            {
                return Content(HttpStatusCode.NotFound, OperationResult.Error(-1, $"Catalogue '{cataloguePath}' not found", ""));
            }


            try
            {
                // Metadata is read from the cache rather than from the catalogue file; null means
                // nothing is available for this catalogue.
                var wmc = FileCatalogueCache.Instance.GetVssMetadata(catalogueId);
                if (wmc == null)
                {
                    return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, $"Vss metadata for catalogue '{cataloguePath}' not found.",""));

                }
                return GenerateVssNode(wmc, writerId, componentName, logicalPath, catalogueId);
                
            }
            catch (Exception ex)
            {
                var msg = $"Error getting Vss node for writer {writerId}, component '{componentName}', logical path '{logicalPath}' not found, for catalogue '{cataloguePath}'";
                EventLog.LogError(ErrorLevel.Critical, nameof(TreeNodesController),"", msg, ex);
                return Content(System.Net.HttpStatusCode.InternalServerError, OperationResult.Error(-1,msg,""));
            }
        }

        /// <summary>
        /// Gets the tree node for a path on this host.
        /// </summary>
        /// <param name="catalogueId">The catalogue identifier.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        [Route("api/v1/catalogue/{catalogueId}/TreeNodes/{*key}", Name = "TreeNodesByCatalogueRoute")]
        [ResponseType(typeof (TreeNodes))]
        public IHttpActionResult GetFromCatalogue(string catalogueId, string key)
        {
            var cataloguePath = FileCatalogueHelper.GetCataloguePath(catalogueId);
            if (string.IsNullOrWhiteSpace(cataloguePath) || !File.Exists(cataloguePath))
            {
                return Content(HttpStatusCode.NotFound, OperationResult.Error(-1, $"Catalogue '{cataloguePath}' not found", ""));
            }


            try
            {
                // The wildcard key is URL-decoded and given a trailing separator, so its
                // LogicalPath matches the form under which earlier listings cached the traverser.
                var requestedPath = Path.FromString(PathHandler.AddTrailingDirectorySeparator(System.Web.HttpUtility.UrlDecode(key)));
                var traverser = FileCatalogueCache.Instance.GetTraverser(catalogueId, requestedPath.LogicalPath);
                // Null means no earlier listing of the parent directory cached this path in
                // FileCatalogueCache.
                if (traverser == null)
                {
                    return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, $"Traverser for {key} not found, for catalogue {cataloguePath}", ""));
                }
                // Listing this directory also caches its child traversers, so each response makes
                // one more level reachable.
                return Ok(PopulateFileCatalogueTraverser(traverser, catalogueId));
            }
            catch (Exception ex)
            {
                var msg = $"Error getting tree nodes for path '{key}', for catalogue '{cataloguePath}'";
                EventLog.LogError(ErrorLevel.Critical, nameof(TreeNodesController),"", msg, ex);
                return Content(System.Net.HttpStatusCode.InternalServerError, OperationResult.Error(-1,msg,""));
            }


        }

        /// <summary>
        /// Gets the exchange databases.
        /// </summary>
        /// <param name="catalogueId">The catalogue identifier.</param>
        /// <returns></returns>
        [Route("api/v1/catalogue/{catalogueId}/ExchangeDatabases")]
        [ResponseType(typeof (IEnumerable<TreeNode>))]
        public IHttpActionResult GetExchangeDatabases(string catalogueId)
        {
            FileCatalogueTraverser fileCatalogueTraverser;
            WriterMetadataCollection metadata;
            string errorMsg;
            var result = FileCatalogueHelper.GetRootCatalogueTraverser(catalogueId, out fileCatalogueTraverser,out metadata, out errorMsg);
            if (result != HttpStatusCode.OK)
                return Content(result, OperationResult.Error(-1, errorMsg,""));

            try
            {
                var exchangeDatabases = new List<TreeNode>();

                // Only writers whose id equals the Exchange writer GUID are searched. If metadata
                // is null, the exception is caught below and becomes a 500.
                foreach (var wm in metadata.Writers.Where(x => x.WriterId == VssApplicationSupport.WriterGuids.Exchange))
                {
                    foreach (var component in wm.TopLevelComponents)
                    {
                        exchangeDatabases.AddRange(FindExchangeDatabases(catalogueId, component));
                    }
                }

                return Ok(exchangeDatabases);
            }
            catch (Exception ex)
            {
                var cataloguePath = FileCatalogueHelper.GetCataloguePath(catalogueId);
                // FormatWith fills the localized template with the catalogue path.
                var msg = lsErrorGettingExchangeDatabasesFromCatalogue.FormatWith(cataloguePath);
                EventLog.LogError(ErrorLevel.Critical, nameof(TreeNodesController),"", msg, ex);

                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(-1, msg,""));
            }

        }

        /// <summary>
        /// Recursively collects one node for each .edb file in a component subtree. depth is
        /// incremented on entry, so top-level components are at depth 1. Only components at depth 3
        /// or deeper that have children add their formatted name to the owner path handed down to
        /// their children. A component's own files use the incoming owner, not a path that includes
        /// itself. Example: top (1) → A (2) → B (3, has children) → C (4, has children) → D: files
        /// in B get owner "", files in C get "B", and files in D get "B\C".
        /// </summary>
        private List<TreeNode> FindExchangeDatabases(string catalogueId, WriterMetadata.Component component, int depth = 0, string storageGroupPathFormatted = "")
        {
            depth++;
            var exchangeDatabases = new List<TreeNode>();

            foreach (var file in component.Files)
            {
                // The extension match ignores case, so "Mailbox.EDB" is also found.
                if (file.FileSpec.EndsWith(".edb", StringComparison.InvariantCultureIgnoreCase))
                {
                    var detail = new ExchangeDatabaseDetail()
                    {
                        DetailType = "ExchangeDatabaseDetail",
                        FullPath = System.IO.Path.Combine(file.Path, file.FileSpec),
                        DisplayName = file.FileSpec,
                        DatabaseOwner = storageGroupPathFormatted,
                        VssComponentLogicalPath = component.LogicalPath
                    };

                    var node = new TreeNode()
                    {
                        Name = component.ComponentName,
                        Url = "",
                        Detail = detail
                    };
                    exchangeDatabases.Add(node);
                }
            }

            var newStorageGroupPath = storageGroupPathFormatted;
            // depth>2 skips the first two levels, so they never appear in the owner path.
            if (component.Children.Any() && depth>2)
            {
                string cName;
                // Only the formatted name is used; the cName out value is ignored.
                var fName = ComponentUtil.GetComponentNameFormatted(component, out cName);

                // A backslash is added only between segments, so the path never begins with a
                // separator.
                if (!newStorageGroupPath.IsNullOrWhiteSpace())
                    newStorageGroupPath += @"\";
                newStorageGroupPath += fName;

            }
            foreach (var child in component.Children)
            {
                exchangeDatabases.AddRange(FindExchangeDatabases(catalogueId, child, depth, newStorageGroupPath));
            }

            return exchangeDatabases;
        }

        private IHttpActionResult GenerateVssNode(WriterMetadataCollection wmc, string writerId,
            string componentName = null, string logicalPath = "", string catalogueId="")
        {
            System.Guid writerIdGuid;
            // A writer id that is not a valid GUID is rejected with 400 before any metadata is
            // searched.
            if (!Guid.TryParse(writerId, out writerIdGuid))
            {
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, $"Invalid VSS writer ID in '{writerId}'",""));
            }

            // Every branch inside this loop returns, so only the first writer with a matching id
            // is ever examined.
            foreach (var wm in wmc.Writers.Where(x => x.WriterId == writerIdGuid))
            {
                if (string.IsNullOrWhiteSpace(componentName))
                {
                    // Files is set to an empty list rather than null, which keeps the response
                    // shape the same as component listings.
                    var children = wm.TopLevelComponents.Select(c => MapperHelper.Map<TreeNode>(c, Url, catalogueId)).ToList();
                    return Ok(new TreeNodes { Children = children, Files = new List<TreeNode>() });
                }

                WriterMetadata.Component component = null;
                // Every component root is searched in order, and FindComponent descends into
                // children. The first match wins.
                foreach (var c in wm.Components)
                {
                    component = FindComponent(c, componentName, logicalPath);
                    if (component != null)
                        break;
                }

                if (component != null)
                {
                    var children = component.Children.Select(c => MapperHelper.Map<TreeNode>(c, Url, catalogueId)).ToList();
                    // Each file node's path is the file's directory joined with its FileSpec as a
                    // single path component. This Map overload is given no Url.
                    var files = component.AllFiles.Select(file => MapperHelper.Map<TreeNode>(Path.FromString(file.Path) / new Path.Component(file.FileSpec),catalogueId)).ToList();
                    return Ok(new TreeNodes { Children = children, Files = files });

                }

                // The writer exists but no component matched both the name and the logical path.
                return Content(HttpStatusCode.NotFound, OperationResult.Error(-1, $"VSS component '{writerId}/{componentName}' not found.", ""));
            }

            return Content(HttpStatusCode.NotFound, OperationResult.Error(-1, $"VSS writer '{writerId}' not found.", ""));

        }

        private WriterMetadata.Component FindComponent(WriterMetadata.Component component, string componentName, string logicalPath)
        {
            // The name must match exactly, with case. Logical paths are compared after converting
            // backslashes to slashes, so "Group\DB" matches "Group/DB".
            if (component.ComponentName == componentName && component.LogicalPath.Replace('\\', '/') == logicalPath.Replace('\\', '/'))
            {
                return component;

            }

            // Depth-first search; it returns as soon as any subtree yields a match.
            foreach (var child in component.Children)
            {
                var found = FindComponent(child, componentName, logicalPath);
                if (found != null)
                    return found;
            }
            return null;
        }

        private List<TreeNode> GetAllRootNodes(string backupJobBeingEdited)
        {
            var volumeNodes = new List<TreeNode>();

            // No drive info provider is supplied (Maybe.Nothing).
            var rootFsTrav = new RootFilesystemTraverser(false, true, true, Maybe<IDriveInfoProvider>.Nothing);
            // One metadata snapshot is read and reused for every volume, so all nodes are built
            // from the same VSS state.
            var vmClone = VssApplicationSupport.MetadataCollection;

            foreach (var path in rootFsTrav.GetDirectoryPaths())
            {
                var volume = MapperHelper.Map<TreeNode>(path, vmClone, Url);
                // Detail is filled in here, before UpdateVolumeProtectionStatus, which needs each
                // node's Detail to be a VolumeDetails.
                volume.Detail = VolumeDetailsHelper.GatherVolumeDetails(path, vmClone, Url, "");
                volumeNodes.Add(volume);
            }

            // Marks volumes that other backup jobs already cover; the job being edited is
            // excluded.
            UpdateVolumeProtectionStatus(volumeNodes, backupJobBeingEdited);

            return volumeNodes;
        }

        private IEnumerable<IDriveInfo> GetAllDriveInfos()
        {
                // Enumerates logical drives, with no custom drive info provider.
                var drivesInfoTrav = RootFilesystemTraverser.ForLogicalDrives(Maybe<IDriveInfoProvider>.Nothing);
                return drivesInfoTrav.GetLocalDriveInfos();
        }

        /// <summary>
        /// Populates the TreeNode with the path and volume details.
        /// </summary>
        /// <param name="trav">The trav.</param>
        /// <param name="wmc">The Vss Metadata</param>
        /// <returns></returns>
        private TreeNode GetTreeNode(WelmeVio.Traverser.Traverser trav, string catalogueId, WriterMetadataCollection wmc)
        {
            var fileInfo = trav.GetFileInfo();
            var path = trav.GetPath();
            // Catalogue child traversers are directories, so their file info is forced to
            // directory form before mapping.
            var treenode= MapperHelper.Map<TreeNode>(path, Url, CreateDirectoryFileInfo(fileInfo),catalogueId);

            // Volume details are gathered against the catalogue's metadata, not the live host
            // metadata.
            treenode.Detail = VolumeDetailsHelper.GatherVolumeDetails(path, wmc, Url,catalogueId);
            return treenode;
        }

        private FileInfo CreateDirectoryFileInfo(FileInfo fi)
        {
            // Copies the info and ORs in the Directory attribute. Other attributes stay as they
            // are; for example, ReadOnly becomes ReadOnly|Directory.
            return new FileInfo(fi.Size, fi.ModificationTime, fi.CreationTime, fi.FileAttributes | FileAttributes.Directory);
        }

        /// <summary>
        /// Lists one level of a catalogue directory. Each child traverser becomes a directory node
        /// and is cached for later lookups, and each entry from GetFiles becomes a file node.
        /// </summary>
        private TreeNodes PopulateFileCatalogueTraverser(WelmeVio.Traverser.Traverser trav, string catalogueId)
        {
            var directoryNodes = new List<TreeNode>();
            var fileNodes = new List<TreeNode>();
            var dirPath = trav.GetPath();


            foreach (var t in trav)
            {
                FileCatalogueCache.Instance.AddOrUpdateTraverser(catalogueId, t.GetPath().LogicalPath, t as FileCatalogueTraverser);
                var childfileInfo = t.GetFileInfo();

                directoryNodes.Add(MapperHelper.Map<TreeNode>(t.GetPath(), Url, CreateDirectoryFileInfo(childfileInfo),
                    catalogueId));
            }



            foreach (var fileInfo in trav.GetFiles())
            {
                // The file key is joined onto the directory path, so file nodes carry full paths.
                Path fullPath = dirPath / fileInfo.Key;

                fileNodes.Add(MapperHelper.Map<TreeNode>(fullPath, Url, fileInfo.Value, catalogueId));
            }


            var result= new TreeNodes
            {
                Children = directoryNodes,
                Files = fileNodes
            };


            return result;
        }

        private void UpdateVolumeProtectionStatus(List<TreeNode> volumeNodes, string backupJobToExclude)
        {
            // bareMetalProtected stays true once any job sets it. systemProtected ends true only
            // if some job backs up the entire system, because the loop breaks at that point.
            bool bareMetalProtected = false;
            bool systemProtected = false;

            // Every cached job except the one being edited counts. An empty key excludes only a
            // job whose key is empty.
            var allJobs =
                from mj in JobCache.Instance.GetJobs()
                where mj.Key != backupJobToExclude
                select mj;

            var allProtectedVolumeNames = new HashSet<Path>();

            foreach (var job in allJobs)
            {
                var systemSelections = job.Selections.GetSelection<SystemSelections>();
                systemProtected = systemSelections.BackupEntireSystem;
                if (systemProtected)
                    break;
                if (!bareMetalProtected)
                    bareMetalProtected = systemSelections.BareMetal;

                // Selected volume names are normalised the same way as node names below, so the
                // HashSet lookup matches.
                var paths =
                    from selection in job.Selections.GetSelection<VolumeSelections>().Selections.Cast<VolumeSelection>()
                    select Path.FromString(PathHandler.AddTrailingDirectorySeparator(selection.VolumeName));
                allProtectedVolumeNames.UnionWith(paths);
            }

            // Every node's Detail must be a VolumeDetails. Any other type makes the `as` cast
            // return null.
            foreach (var node in volumeNodes)
            {
                var details = node.Detail as VolumeDetails;
                // When a job protects the entire system, every volume is marked without any
                // further checks.
                if (systemProtected)
                {
                    details.ProtectedInAnotherJob = true;
                    continue;
                }

                var path = Path.FromString(PathHandler.AddTrailingDirectorySeparator(node.Name));

                // A volume counts as protected if another job selects it explicitly, or if some
                // job selects bare metal and this volume is a bare-metal volume.
                if (allProtectedVolumeNames.Contains(path)
                    ||
                    (bareMetalProtected && BareMetalVolumesInfo.Instance.IsBareMetalVolume(path)))
                {
                    details.ProtectedInAnotherJob = true;
                }
            }
        }
    }
}
