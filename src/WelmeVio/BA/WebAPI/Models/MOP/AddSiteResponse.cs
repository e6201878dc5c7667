using System.Collections.Generic;
using WelmeVio.BA.Licensing.MOP.API;

namespace WelmeVio.BA.WebAPI.Models.MOP
{
    /// <summary>
    /// Response that returns the new site's id and the resulting list of sites.
    /// </summary>
    public class AddSiteResponse
    {
        public int SiteId { get; set; }
        public List<MopSite> Sites { get; set; }
    }
}
