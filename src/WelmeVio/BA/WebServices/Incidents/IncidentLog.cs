/*
 * Records incidents, either caught exceptions or support requests, as registry settings sections,
 * and later reports the ones not yet sent. An Incident is keyed by the tick count of the moment it
 * was created. Its IncidentItem carries that same time, the current process's id and name, and the
 * payload. IncidentLog's static methods create and save incidents, update request payloads, reload
 * incidents by key and mark them as logged once they have been reported. GetUnsent filters on the
 * logged flag and hands back only the items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Config;
using WelmeVio.Settings;

namespace WelmeVio.BA.WebServices.Incidents
{
    [Serializable]
    [ClassSetting(ClassSectionType.Dependant, Serialization.Stores.StoreType.RegistryKey, "configuration\\inc", false)]
    public class Incident : SettingsBase
    {
        /// <summary>
        /// The persisted key. It equals the Ticks of the item's creation time, which is how
        /// MarkIncidentsAsLogged finds the entry again.
        /// </summary>
        [KeySetting]
        private long ticks;

        [Setting]
        private IncidentItem item;

        [Setting]
        private DateTime loggedDate;

        [Setting]
        private bool isLogged = false;

        public IncidentItem Item
        {
            get { return item; }
        }

        public DateTime LoggedDate
        {
            get { return loggedDate; }
        }

        public bool IsLogged
        {
            get { return isLogged; }
        }

        public Incident(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Rebuilds a stored incident from its key; the settings saved under that key are loaded
        /// into the fields.
        /// </summary>
        public Incident(long ticks)
        {
            this.ticks = ticks;
            LoadSettings();
        }

        /// <summary>
        /// Creates a new incident that is not yet saved. The key and the item time share one
        /// DateTime.Now reading, so two incidents created in the same tick get the same key.
        /// </summary>
        public Incident(IIncidentData data)
        {
            var now = DateTime.Now;
            this.ticks = now.Ticks;
            this.item = new IncidentItem(now, data);
        }

        /// <summary>
        /// Changes only the in-memory state; Save must be called to persist the flag.
        /// </summary>
        public void MarkAsLogged()
        {
            this.isLogged = true;
            this.loggedDate = DateTime.Now;
        }

        public void Save()
        {
            SaveSettings();
        }
    }

    public class IncidentLog
    {
        public static IncidentInfo GetUnsent()
        {
            // Unsent means IsLogged is false, and each stored incident is loaded to check it.
            return new IncidentInfo(GetIncidents(true).ConvertAll(x => x.Item).ToArray());
        }

        public static Incident CreateForException(Exception ex)
        {
            var incident = new Incident(ExceptionIncidentData.Get(ex));
            incident.Save();
            return incident;
        }

        public static Incident CreateForRequest(ISupportRequestArgs requestArgs)
        {
            var incident = new Incident(RequestIncidentData.Get(requestArgs));
            incident.Save();
            return incident;
        }

        /// <summary>
        /// The payload is changed in place and the whole incident is saved again. Any other payload
        /// type raises ArgumentException before the action runs.
        /// </summary>
        public static Incident UpdateRequestIncident(Incident incident, Action<RequestIncidentData> updateAction)
        {
            if (!(incident.Item.Data is RequestIncidentData))
            {
                throw new ArgumentException("incident isn't an IncidentRequest");
            }
            updateAction(incident.Item.Data as RequestIncidentData);
            incident.Save();
            return incident;
        }

        public static void MarkIncidentsAsLogged(IncidentItem[] incidents)
        {
            // Each item is reloaded through the ticks of its time. A failure on one item is
            // swallowed so that the remaining items still get marked.
            foreach (var item in incidents)
            {
                try
                {
                    var incidentEntry = new Incident(item.TimeObject.Ticks);
                    incidentEntry.MarkAsLogged();
                    incidentEntry.Save();
                }
                catch
                {
                }
            }
        }

        public static List<Incident> GetIncidents(bool unsentOnly)
        {
            // long.Parse throws FormatException if any stored key is not numeric, which fails the
            // whole call.
            var keys = new List<string>(KeySettingAttribute.GetAllKeysForSavedSections(typeof(Incident)));
            // Each key is the timestamp of the incident.  Load each incident entry based on this timestamp. 
            var incidents = keys.ConvertAll(key => new Incident(long.Parse(key)));
            if (unsentOnly)
                return incidents.FindAll(incident => !incident.IsLogged);
            return incidents;
        }
    }

    [Serializable]
    public class IncidentItem
    {
        private DateTime time;
        private IncidentContext context;
        private IIncidentData data;

        public DateTime TimeObject
        {
            get { return time; }
        }
        public string Time
        {
            get { return time.ToISO8601UtcString(); }
        }

        public IncidentContext Context
        {
            get { return context; }
        }

        public IIncidentData Data
        {
            get { return data; }
        }

        public IncidentItem(DateTime time, IIncidentData data)
        {
            this.time = time;
            // The context is captured when the item is built. It therefore describes the process
            // that created the incident, not the process that later reads it.
            context = IncidentContext.GetCurrentContext();
            this.data = data;
        }
    }

    [Serializable]
    public class IncidentContext
    {
        [ObsoleteSetting()]
        private string loggedInUserName;
        private string runningProcessName;
        private int runningProcessId;

        public string RunningProcessName
        {
            get { return runningProcessName; }
        }

        public int RunningProcessId
        {
            get { return runningProcessId; }
        }

        public static IncidentContext GetCurrentContext()
        {
            var context = new IncidentContext();
            var process = Process.GetCurrentProcess();
            context.runningProcessId = process.Id;
            context.runningProcessName = process.ProcessName;
            return context;
        }
    }

    [Serializable]
    public class RequestIncidentData : IIncidentData
    {
        private string subject;
        private string emailAddress;
        private string content;
        private bool includeDiagnostics;
        private string multiRequestID;
        private int multiReportCount;
        private long diagnosticsSize;
        private string diagnosticsUrl;
        private DateTime submittedDate;

        public string Subject
        {
            get { return subject; }
        }

        public string EmailAddress
        {
            get { return emailAddress; }
        }

        public string Content
        {
            get { return content; }
        }

        public bool IncludeDiagnostics
        {
            get { return includeDiagnostics; }
        }

        public string MultiRequestID
        {
            get { return multiRequestID; }
        }

        public int MultiReportCount
        {
            get { return multiReportCount; }
        }

        public long DiagnosticsSize
        {
            get { return diagnosticsSize; }
            set { diagnosticsSize = value; }
        }

        public string DiagnosticsUrl
        {
            get { return diagnosticsUrl; }
            set { diagnosticsUrl = value; }
        }

        public string SubmittedDate
        {
            // Until UpdateSubmitted runs, this formats the default DateTime value.
            get { return submittedDate.ToISO8601UtcString(); }
        }


        /// <summary>
        /// Uses local time, like the incident timestamps.
        /// </summary>
        public void UpdateSubmitted()
        {
            submittedDate = DateTime.Now;
        }

        /// <summary>
        /// The diagnostics size and URL are left unset here. They have setters so they can be
        /// filled in after creation.
        /// </summary>
        public static RequestIncidentData Get(ISupportRequestArgs requestArgs)
        {
            var incident = new RequestIncidentData();
            incident.content = requestArgs.Content;
            incident.emailAddress = requestArgs.EmailAddress;
            incident.subject = requestArgs.Subject;
            incident.includeDiagnostics = requestArgs.IncludeDiagnostics;
            incident.multiRequestID = requestArgs.MultiRequestID;
            incident.multiReportCount = requestArgs.MultiReportCount;

            return incident;
        }
    }

    [Serializable]
    public class ExceptionIncidentData : IIncidentData
    {
        private List<ExceptionIncidentItem> chain;

        public ExceptionIncidentItem[] Chain
        {
            // Returns a copy, so callers cannot change the stored chain.
            get { return chain.ToArray(); }
        }

        private ExceptionIncidentData()
        {
            this.chain = new List<ExceptionIncidentItem>();
        }

        private void Add(ExceptionIncidentItem item)
        {
            chain.Add(item);
        }


        /// <summary>
        /// Records the exception and then each InnerException, outermost first. An exception
        /// wrapping one inner exception gives a two-entry chain. A null exception fails on the
        /// first step because From reads its Message.
        /// </summary>
        public static ExceptionIncidentData Get(Exception ex)
        {
            var incident = new ExceptionIncidentData();
            do
            {
                incident.Add(ExceptionIncidentItem.From(ex));
                ex = ex.InnerException;
            } while (ex != null);
            return incident;
        }
    }

    [Serializable]
    public class ExceptionIncidentItem
    {
        string message;
        string typeName;

        public string Message
        {
            get { return message; }
        }

        public string TypeName
        {
            get { return typeName; }
        }

        /// <summary>
        /// Keeps only the message and the full type name; stack traces are not recorded.
        /// </summary>
        public static ExceptionIncidentItem From(Exception ex)
        {
            var item = new ExceptionIncidentItem();
            item.message = ex.Message;
            item.typeName = ex.GetType().FullName;
            return item;
        }
    }
}
