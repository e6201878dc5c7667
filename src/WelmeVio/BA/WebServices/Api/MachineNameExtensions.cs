/*
 * Fill display fields of a DTO from the machine lookups on the web service singleton.
 * InjectMachineName copies the machine's name when the machine is found. InjectSiteId and
 * InjectSiteName first try the WAN lookup and take the remote site's values. They fall back to the
 * local site's values when the machine is found locally, and set the field to null when neither
 * lookup finds it.
 */
using WelmeVio.Functional;

namespace WelmeVio.BA.WebServices.Api
{
    public static class MachineNameExtensions
    {
        public static T InjectMachineName<T>(this T dto) where T : IHasMachineName, IHasMachineId
        {
            // When the lookup finds nothing, the existing MachineName is left unchanged. The site
            // helpers below clear their field instead.
            foreach (var machine in WebService.Instance.LookupMachine(dto.GetMachineId()))
            {
                dto.MachineName = machine.MachineName;
            }
            return dto;
        }

        public static T InjectSiteId<T>(this T dto) where T : IHasMachineId, IHasSiteId
        {
            var siteInfo = WebService.Instance.LookupMachineForWAN(MachineId.UnsafeFromString(dto.MachineId));
            // A WAN hit wins and returns at once, with the second item of the first result
            // supplying the site.
            foreach (var si in siteInfo)
            {
                dto.SiteId = si.Item2.SiteId.ToString();
                return dto;
            }

            // Reached only when the WAN lookup is empty. A locally known machine then gets this
            // site's own id.
            foreach (var machine in WebService.Instance.LookupMachine(MachineId.UnsafeFromString(dto.MachineId)))
            {
                dto.SiteId = WebService.Instance.SiteId;
                return dto;
            }

            dto.SiteId = null;
            return dto;
        }

        public static T InjectSiteName<T>(this T dto) where T : IHasMachineId, IHasSiteName
        {
            var siteInfo = WebService.Instance.LookupMachineForWAN(MachineId.UnsafeFromString(dto.MachineId));
            foreach (var si in siteInfo)
            {
                dto.SiteName = si.Item2.SiteName;
                return dto;
            }

            foreach (var machine in WebService.Instance.LookupMachine(MachineId.UnsafeFromString(dto.MachineId)))
            {
                dto.SiteName = WebService.Instance.SiteName;
                return dto;
            }

            dto.SiteName = null;
            return dto;
        }
    }
}
