/*
 * Serves a backup scheme over HTTP GET by key. Only the key "CloudBasic" yields a scheme, which
 * the helper builds as a default-constructed BackupScheme. Any other key gets a 404 response.
 */
using System.Web.Http;
using WelmeVio.BA.WebAPI.Models;

namespace WelmeVio.BA.WebAPI.Controllers
{
    public class BackupSchemeController : ApiController
    {
        [Route("api/v1/BackupScheme/{key}")]
        public IHttpActionResult Get(string key)
        {
            BackupScheme lScheme = null;

            if (key == "CloudBasic")
            {
                lScheme = MkDailyScheme();
            }
            else
            {
                return NotFound();
            }

            return Ok(lScheme);
        }

        private BackupScheme MkDailyScheme()
        {

            return new BackupScheme();
        }
    }
}
