using System.Collections.Generic;
using WelmeVio.BA.Licensing.MOP.API;

namespace WelmeVio.BA.WebAPI.Models.MOP
{
    /// <summary>
    /// Response that returns the new id together with a list of MopSite entries.
    /// </summary>
    public class AddClientResponse
    {
        public string Id { get; set; }
        public List<MopSite> Clients { get; set; } 
    }
}
