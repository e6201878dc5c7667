/*
 * Builds the AutoMapper maps that turn traversed file-system paths and VSS writer components into
 * TreeNode models for the web API, plus drive-info and VSS detail maps. The constructor registers
 * every map. At map time, a UrlHelper and an optional catalogue string are read as context objects
 * to build each node's Url, and whether the catalogue is blank picks the route. After a path's
 * members are mapped, it gets its directory flag, time, size and MIME type from file details. A
 * component's Detail is filled through MapperHelper.Map.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Web.Http.Routing;
using AutoMapper;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    public class TreeNodeProfile : Profile
    {
        public TreeNodeProfile()
        {
            CreateMapForVSSComponent();
            CreateMapForPath();
            CreateMapForVssDetail();
            CreateMapForDriveInfo();
        }

        private void CreateMapForDriveInfo()
        {
            // Only the Models-to-IO direction of the DriveType enum is registered here.
            CreateMap<Models.DriveType, WelmeVio.IO.DriveType>();
            CreateMap<IDriveInfo, Models.DriveInfo>();
        }

        private void CreateMapForPath()
        {
            // The node's Name comes from the path's file name, and its Key comes from the full
            // logical path.
            CreateMap<Traverser.Path, TreeNode>()
                .ForMember(node => node.Name, mcfg =>
                {
                    mcfg.ResolveUsing(path => path.FileName.ToString());
                })
                .ForMember(node => node.Key, mcfg =>
                {
                    mcfg.ResolveUsing(path => path.LogicalPath);
                })
                .ForMember(node => node.Url, mcfg =>
                {
                    // If no UrlHelper is supplied, the null-conditional call leaves Url null. A
                    // null or whitespace catalogue uses the plain path route; otherwise the
                    // catalogue route is used. For example, catalogue "Main" with logical path
                    // "C:\a" links TreeNodesByCatalogueRoute with catalogName "Main" and path
                    // "C:\a".
                    mcfg.ResolveUsing((path, node, members, resolutionContext) =>
                    {
                        UrlHelper urlHelper = resolutionContext.GetContextObject<UrlHelper>();
                        string catalogue =
                            resolutionContext.GetContextObject<string>();
                        string logicalPath = path.LogicalPath;
                        return string.IsNullOrWhiteSpace(catalogue)
                            ? urlHelper?.Link("TreeNodesByPathRoute", new {path = logicalPath})
                            : urlHelper?.Link("TreeNodesByCatalogueRoute",
                                new {catalogName = catalogue, path = logicalPath});
                    });
                })
                .AfterMap((path, node, resolutionContext) =>
                {
                    // A FileInfo passed with the mapping is preferred. When that Maybe is empty,
                    // the details are looked up from the path itself, so callers that already hold
                    // file details avoid a second lookup.
                    Maybe<Traverser.FileInfo> fileInfo =
                        Maybe<Traverser.FileInfo>.Just(
                            resolutionContext.GetContextObject<Traverser.FileInfo>());

                    // Iterating the Maybe applies the details only for a value it yields. If none
                    // is yielded, the node keeps whatever these four members held before AfterMap.
                    foreach (Traverser.FileInfo info in fileInfo.IsEmpty
                        ? Traverser.FileInfo.MaybeFromPath(path)
                        : fileInfo)
                    {
                        node.IsDirectory = info.IsDirectory;
                        node.LastMDateTime = info.ModificationTime;
                        node.Size = info.Size;

                        // Directories get no MIME type. For files, the type is chosen from the
                        // extension of the logical path.
                        if (!node.IsDirectory)
                        {
                            node.MIMEType = System.Web.MimeMapping.GetMimeMapping(path.LogicalPath);
                        }
                    }
                });
        }

        private void CreateMapForVSSComponent()
        {
            CreateMap<WriterMetadata.Component, TreeNode>()
                .ForMember(node => node.Name, mcfg =>
                {
                    mcfg.ResolveUsing(
                        c => c.ComponentName);
                })
                .ForMember(node => node.Key, mcfg =>
                {
                    // The key joins writer id, component name and logical path with slashes;
                    // writer W, component C and path P give "W/C/P".
                    mcfg.ResolveUsing(
                        c => $"{c.WriterId}/{c.ComponentName}/{c.LogicalPath}");
                })
                .ForMember(node => node.Url,
                    m =>
                    {
                        // The route selection follows the path map. Note that the
                        // componentLogicalPath route value is filled from ComponentName, not
                        // LogicalPath. Expanded is always false for components.
                        m.ResolveUsing((component, node, members, resolutionContext) =>
                        {
                            UrlHelper urlHelper = resolutionContext.GetContextObject<UrlHelper>();
                            string catalogue =
                                resolutionContext.GetContextObject<string>();
                            return string.IsNullOrWhiteSpace(catalogue)
                                ? urlHelper?.Link("VssTreeNodesRoute", new
                                {
                                    writerNameOrId = component.WriterId,
                                    componentLogicalPath = component.ComponentName,
                                    path = component.LogicalPath
                                })
                                : urlHelper?.Link("VssTreeNodesByCatalogueRoute", new
                                {
                                    catalogName = catalogue,
                                    writerNameOrId = component.WriterId,
                                    componentLogicalPath = component.ComponentName,
                                    path = component.LogicalPath
                                });
                        });
                    })
                .ForMember(node => node.Expanded,
                    mcfg => { mcfg.UseValue(false); })
                .ForMember(node => node.Detail,
                    m => { m.ResolveUsing(c => MapperHelper.Map<VssDetail>(c)); });
        }

        private void CreateMapForVssDetail()
        {
            // Expandable is true exactly when the component has at least one child.
            CreateMap<WriterMetadata.Component, VssDetail>()
                .ForMember(detail => detail.IsSelectable, m => { m.ResolveUsing(c => c.Selectable); })
                .ForMember(detail => detail.Expandable,
                    mcfg => { mcfg.ResolveUsing(c => !c.Children.IsEmpty()); })
                .ForMember(detail => detail.Volumes,
                    m =>
                    {
                        // Select is deferred, so mount-point lookups run only when Volumes is
                        // enumerated. Volume GUID paths beginning with \\?\Volume are replaced by
                        // their first mount point, or kept unchanged when none exists. Other
                        // entries pass through as they are.
                        m.ResolveUsing(c => c.VolumesRecursive.Select(v =>
                        {
                            return v.StartsWith("\\\\?\\Volume")
                                ? Volume.GetVolumeMountPoints(v).FirstOrDefault() ?? v
                                : v;
                        }));
                    })
                .ForMember(detail => detail.DisplayName, m =>
                {
                    m.ResolveUsing(c =>
                    {
                        string friendlyName = "";
                        // DisplayName is the returned formatted name. The friendlyName output is
                        // discarded.
                        return ComponentUtil.GetComponentNameFormatted(c, out friendlyName);
                    });
                });
        }
    }
}
