#region Using Declarations
using System.ComponentModel;
using System.Net.Http;
using System.Web.Http;
using WelmeVio.BA.Restore;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.Destinations;
using WelmeVio.BA.WebAPI.Models.MOP;



#endregion



namespace WelmeVio.BA.WebAPI.Controllers
{
    /// <summary>
    /// Dummy controller that exposes models used as parameters, return values and in contained fileds for the purpose of getting the documentation generator to refresh appropriate documentation pages
    /// </summary>
    [RoutePrefix("doc   ")]
    [Category(" Models (documentation for indirectly referenced models)")]



    internal class DummyModelsDocumentationController
    {
    }
}
