using System.Web.Http;
using System.ComponentModel;

namespace WelmeVio.BA.WebAPI.Controllers
{
    /// <summary>
    /// Notification types list
    /// </summary>
    [Category(" Notifications")]
    [RoutePrefix("doc   ")]
    internal class DummyNotificationTypesDocumentationController
    {
    }
}
