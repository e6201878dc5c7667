/*
 * Lists the available backup strategies for HTTP GET as two entries: disk-to-disk-to-cloud first,
 * then disk-to-local. Each entry pairs a fixed name and image file with a title and description
 * read from static fields marked for localization. Each also carries a link to its backup job
 * prototype, built from the named route "BackupJobPrototypeById" with that prototype's id. The
 * static constructor passes the type to LocalizedSettings once, before any instance runs Get, so
 * the marked fields are loaded before they are read.
 */
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Globalization;

namespace WelmeVio.BA.WebAPI.Controllers
{
    public class BackupStrategyController : ApiController
    {
        [LocalizedSetting]
        private static string lsDiskToLocalTitle = "Disk to local storage";
        [LocalizedSetting]
        private static string lsDiskToLocalDescription = "Back up one or more volumes to a local storage for secure offsite protection.";

        [LocalizedSetting]
        private static string lsDiskToDiskToCloudTitle = "Disk to disk to cloud";
        [LocalizedSetting]
        private static string lsDiskToDiskToCloudDescription = "Secure your systems and data using local backups for fast recovery and cloud backups for offsite protection.";

        static BackupStrategyController()
        {
            LocalizedSettings.Load(typeof(BackupStrategyController));
        }

        [ResponseType(typeof(IEnumerable<BackupStrategy>))]
        public IHttpActionResult Get()
        {
            var result = new List<BackupStrategy>();

            // The order of these Add calls sets the order of the strategies in the response.
            result.Add(GetD2D2CStrategy());
            result.Add(GetVolumesToLocalStrategy());

            return Ok(result);
        }

        private BackupStrategy GetVolumesToLocalStrategy()
        {
            // Url.Link builds the link from the current request and the named route, and the id
            // picks which prototype it points to.
            var prototypeUri = Url.Link("BackupJobPrototypeById", new { id = "Volumes2LocalPrototype" });

            return new BackupStrategy
            {
                Name = "Volumes to local",
                Title = lsDiskToLocalTitle,
                Description = lsDiskToLocalDescription,
                BackupJobPrototypeUri = prototypeUri,
                ImageUri = "D2D.svg"
            };
        }

        private BackupStrategy GetD2D2CStrategy()
        {
            var prototypeUri = Url.Link("BackupJobPrototypeById", new { id = "Volumes2Local2CloudPrototype" });

            return new BackupStrategy
            {
                Name = "D2D2C",
                Title = lsDiskToDiskToCloudTitle,
                Description = lsDiskToDiskToCloudDescription,
                BackupJobPrototypeUri = prototypeUri,
                ImageUri = "D2D2C.svg"
            };
        }
    }
}
