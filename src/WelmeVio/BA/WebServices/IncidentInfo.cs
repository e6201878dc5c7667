/*
 * Wraps an incident array supplied by the caller and exposes that same array reference through
 * Incidents.
 */
using WelmeVio.BA.WebServices.Incidents;

namespace WelmeVio.BA.WebServices
{
    public class IncidentInfo
    {
        public IncidentInfo(IncidentItem[] incidents)
        {
            this.incidents = incidents;
        }

        private IncidentItem[] incidents;

        public IncidentItem[] Incidents
        {
            get { return this.incidents; }
        }
		
    }
}
