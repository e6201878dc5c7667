using System.Collections.Generic;
using WelmeVio.BA.Licensing.MOP.API;

namespace WelmeVio.BA.WebAPI.Models.MOP
{
    /// <summary>
    /// Response that lists the sites belonging to one client id.
    /// </summary>
    public class GetSitesResponse
    {
        public int ClientId { get; set; }
        public List<MopSite> Sites { get; set; }
    }
}
