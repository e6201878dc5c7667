/*
 * Serves a read-only REST GET that reports whether the mail server is enabled, building a fresh
 * MailServer from the saved settings on every call. The nested Helper gives the routable base an
 * empty key list and takes the last-modified time from those same saved settings.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Functional;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
    public class MailServerStatusService : RoutableRestServiceBase<MailServerStatus, MailServerStatusResponse>
    {
        /// <summary>
        /// Helper function to produce objects that represent instructions on how to call the API to access MailServerStatus
        /// </summary>
        public static Link Link()
        {
            // The request has no fields, so an empty instance describes the whole route.
            return new MailServerStatus().GetLink();
        }

        #region IRestServiceHelper implementation

        protected override HelperBase RestServiceHelper
        {
            get { return new Helper(); }
        }

        public class Helper : HelperBase
        {
            protected override IEnumerable<string> GetKeyFields(MailServerStatus request)
            {
                yield break;
            }

            public override Maybe<DateTime> LastModified(MailServerStatus request, bool forResponse)
            {
                // Both arguments are ignored; the time comes only from the saved mail settings.
                return Web.Mail.MailServer.CreateInstanceUsingSavedSettings().LastModified;
            }
        }

        #endregion

        /// <summary>
        /// Only the Enabled flag is copied from the mail server.
        /// </summary>
        public static MailServerStatus MkMailServerStatus(Web.Mail.MailServer mailServer)
        {
            return new MailServerStatus
            {
                Enabled = mailServer.Enabled
            };
        }

        protected override MailServerStatusResponse ProcessGet(MailServerStatus request)
        {
            return new MailServerStatusResponse
            {
                MailServerStatus = MkMailServerStatus(Web.Mail.MailServer.CreateInstanceUsingSavedSettings()),
                ErrorMessage = String.Empty
            };
        }
    }
}
