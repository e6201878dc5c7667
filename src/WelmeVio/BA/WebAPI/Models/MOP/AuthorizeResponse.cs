using System.Collections.Generic;
using WelmeVio.BA.Licensing.MOP.API;

namespace WelmeVio.BA.WebAPI.Models.MOP
{
    /// <summary>
    /// Response that returns the clients available once authorization succeeds.
    /// </summary>
    public class AuthorizeResponse
    {
        public List<MopClient> Clients { get; set; }
    }
}
