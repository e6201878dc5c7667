/*
 * Extends the default extension table so that files ending in .json are served as
 * application/json.
 */
using Microsoft.Owin.StaticFiles.ContentTypes;

namespace WelmeVio.BA.WebAPI.Configuration {
  /// <summary>
  /// Makes sure the OWIN file server can serve JSON files.
  /// </summary>
  internal class OwinCustomContentTypeProvider : FileExtensionContentTypeProvider {
    public OwinCustomContentTypeProvider() {
      Mappings.Add(".json", "application/json");
    }
  }
}
