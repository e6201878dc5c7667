/*
 * Runs SSDP-style discovery between one site controller and machines on top of the shared
 * SimpleSSDPClient. Start chooses a role. A site controller multicasts an alive NOTIFY and answers
 * each M-SEARCH by unicast, optionally adding the machine's registration status, which it gets
 * synchronously from a subscriber event. A machine multicasts an M-SEARCH and raises
 * SiteControllerAdvertisement for each site controller NOTIFY it can parse. Messages are single
 * lines: fields are read by splitting on spaces and taking the token after a header, and ids come
 * from the uuid part of USN. Stop makes a machine multicast a byebye, which the site controller
 * raises as MachineSignedOff.
 */
using System;
using System.Net;
using WelmeVio.Logging;
using WelmeVio.Text;

namespace WelmeVio.BA.WebServices.SSDP
{
	/// <summary>
	/// Parsed site controller NOTIFY. The URL comes from the SERVER token and the id from USN.
	/// alive is true for ssdp:alive and false for byebye, and regStat comes from REGSTATS, or
	/// Unknown when it is absent or unrecognised.
	/// </summary>
	public class SiteControllerAdvertisementEventArgs: EventArgs
	{
		public readonly string urlSiteController; // e.g. http://10.99.1.143:8013/api
		public readonly string idSiteController; // e.g. 50f5be9d-76f2-4f10-9797-596b719eacec
		public readonly bool alive;
		public readonly BAMMRegisrtationStatus regStat;

		public SiteControllerAdvertisementEventArgs(string url, string id, bool alive, BAMMRegisrtationStatus regStat)
		{
			this.urlSiteController = url;
			this.idSiteController = id;
			this.alive = alive;
			this.regStat = regStat;
		}
	}

	/// <summary>
	/// Raised on the site controller when a machine's byebye NOTIFY is parsed; URL is that
	/// machine's LOCATION token.
	/// </summary>
	public class MachineSignedOffEventArgs: EventArgs
	{
		public readonly string URL;
		public readonly string Id;
		public MachineSignedOffEventArgs(string url, string id)
		{
			this.URL = url;
			this.Id = id;
		}
	}

	/// <summary>
	/// Handlers set Status for the machine Id. The sender reads Status back after all handlers
	/// return, so with several subscribers the last value written wins, and with none set it is the
	/// enum default.
	/// </summary>
	public class MachineRegisrationStatusEventArgs: EventArgs
	{
		public readonly string Id;
		public MachineRegisrationStatusEventArgs(string id)
		{
			this.Id = id;
		}
		public BAMMRegisrtationStatus Status { get; set; }
	}

	public class SSDPClientForBAMM
	{
		// Singleton pattern
		protected static SSDPClientForBAMM instance = null;
		protected SSDPClientForBAMM() {}

		/// <summary>
		/// Created lazily on first access and reused afterwards.
		/// </summary>
		public static SSDPClientForBAMM Instance {
			get {
				if (instance == null) {
					instance = new SSDPClientForBAMM ();
				}
				return instance;
			}
		}

		/// <summary>
		/// Service type URNs placed in the ST and NT headers. Incoming messages are classified by
		/// looking for these header lines.
		/// </summary>
		public static string strURN_BASiteController = "urn:schemas.prinerex.com:service:SiteController:1";
		public static string strURN_BAMachine = "urn:schemas.prinerex.com:service:Machine:1";

		// Message consts
		private static string strNTS_SSDP_ALIVE = "NTS: ssdp:alive";
		private static string strNTS_SSDP_BYEBYE = "NTS: ssdp:byebye";
		private static string strNT_URN_BAMachine = string.Format("NT: {0}", strURN_BAMachine);
		private static string strNT_URN_BASiteController = string.Format("NT: {0}", strURN_BASiteController);
		private static string strST_URN_BASiteController = string.Format("ST: {0}", strURN_BASiteController);
		private static string strMAN_discover = "MAN:\"ssdp:discover\"";

		/// <summary>
		/// Process-wide client; Start and Stop here start and stop it for every user of that
		/// instance.
		/// </summary>
		private SimpleSSDPClient ssdp = SimpleSSDPClient.Instance;

		/// <summary>
		/// Last search query this site controller answered. An identical message arriving next is
		/// skipped and the field is cleared, so for three identical copies in a row the first is
		/// answered, the second ignored and the third answered again.
		/// </summary>
		string lastSearchQueryForSiteController_guardAgainsDublicates = "";

		public event EventHandler<SiteControllerAdvertisementEventArgs> SiteControllerAdvertisement;
		public event EventHandler<MachineSignedOffEventArgs> MachineSignedOff;
		public event EventHandler<MachineRegisrationStatusEventArgs> IneedToKnowBAmachineRegistrationStatusHandler;

		public bool IsRunning
		{
			get {
				return this.ssdp.IsRunning;
			}
		}

		/// <summary>
		/// Drops everything from the first colon before parsing, so "a.b.c.d:8013" parses as
		/// "a.b.c.d". A string that starts with a colon is parsed whole. IPAddress.Parse throws
		/// FormatException if what remains is not an address literal.
		/// </summary>
		public static IPAddress ConvertStringToIPAddress(string ipWithPort)
		{
			string ip = ipWithPort;
			int ind = ip.IndexOf(':');
			if (ind > 0) {
				ip = ip.Substring (0, ind);
			}
			return IPAddress.Parse (ip);
		}

		/// <summary>
		/// Stop runs first, so switching roles or identities first sends the old machine's byebye
		/// and stops the client. Url and Id are stored before validation, so they are kept even
		/// when ArgumentException is thrown.
		/// </summary>
		public void Start(bool siteController, string myURL, string myId)
		{
			Stop();

			this.Url = myURL;
			this.Id = myId;

			this.siteController = siteController;
			if (siteController)
			{
				// Cleared so the first query after a restart is always answered.
				this.lastSearchQueryForSiteController_guardAgainsDublicates = "";
				if (string.IsNullOrWhiteSpace(myURL) || string.IsNullOrWhiteSpace(myId))
				{
					throw new ArgumentException("SiteController's details are not provided.");
				}
				this.ssdp.Start(ReceiverForSiteController);
				this.BroadcastIamSiteController(true, myURL, myId);
			}
			else
			{
				// The receiver is registered before the search goes out, so unicast replies
				// already have a listener.
				this.ssdp.Start(ReceiverForMachine);
				this.BroadcastSearchForSiteControllers(myId);
			}
		}

		public void Stop()
		{
			if (this.ssdp.IsRunning)
			{
				// Only a machine with both Url and Id set announces its departure; a site
				// controller sends no byebye here. It is sent before the client is stopped.
				if (!string.IsNullOrEmpty(this.Url) && !string.IsNullOrEmpty(this.Id) && (this.siteController == false))
				{
					// this is agent
					this.BroadcastIamMachineSigningOff(this.Url, this.Id);
				}
				this.ssdp.Stop();
			}
		}

		bool siteController;

		string Url { get; set; }
		string Id { get; set; }

		/// <summary>
		/// The site controller accepts searches, which carry the site controller ST line, and
		/// machine NOTIFYs, which carry the machine NT line; everything else is dropped.
		/// </summary>
		bool IsMessageFromBA(string message)
		{
			return  ((!string.IsNullOrWhiteSpace(message)) && 
			         ((message.Contains(strST_URN_BASiteController)) || (message.Contains(strNT_URN_BAMachine))));
		}

		bool IsMessageFromSiteController(string message)
		{
			return ((!string.IsNullOrWhiteSpace(message)) && (message.Contains(strNT_URN_BASiteController)));
		}

		/// <summary>
		/// Returns true for any message with the discover MAN header even when no id can be read;
		/// baMachineId then stays empty and the reply omits REGSTATS. "USN: uuid:abc::urn..." gives
		/// "abc".
		/// </summary>
		bool IsSearchQueryForSiteController(string message, out string baMachineId)
		{
			baMachineId = "";
			if (!message.Contains(strMAN_discover))
			{
				return false;
			}

			string usn;
			if (this.ExtractValueAfterMarker (message, "USN: ", ' ', out usn)) {
				ExtractIdFromUSN (usn, out baMachineId);
			}
			return true;
		}

		/// <summary>
		/// Requires an ssdp:alive or ssdp:byebye NTS, a SERVER token, a USN token and an id inside
		/// the USN. REGSTATS is optional and is matched case-insensitively against Provisional and
		/// Registered.
		/// </summary>
		bool IsSiteControllerAdvertisement(string message, out string urlSiteController, out string idSiteController, out bool alive, out BAMMRegisrtationStatus regStat)
		{
			urlSiteController = "";
			idSiteController = "";
			alive = false;
			regStat = BAMMRegisrtationStatus.Unknown;

			if (message.Contains(strNTS_SSDP_ALIVE))
			{
				alive = true;
			}
			else if (message.Contains(strNTS_SSDP_BYEBYE))
			{
				alive = false;
			}
			else
			{
				return false;
			}

			if (!this.ExtractValueAfterMarker (message, "SERVER: ", ' ', out urlSiteController)) {
				return false;
			}
			string usn;
			if (!this.ExtractValueAfterMarker (message, "USN: ", ' ', out usn)) {
				return false;
			}
			string regStats;
			if (this.ExtractValueAfterMarker (message, "REGSTATS: ", ' ', out regStats)) {
				if (WelmeVio.Text.StringHelper.EqualWithInvariantCultureIgnoringCase(regStats, BAMMRegisrtationStatus.Provisional.ToString()))
				{
					regStat = BAMMRegisrtationStatus.Provisional;
				}
				else if (WelmeVio.Text.StringHelper.EqualWithInvariantCultureIgnoringCase(regStats, BAMMRegisrtationStatus.Registered.ToString()))
				{
					regStat = BAMMRegisrtationStatus.Registered;
				}
				else
				{
					regStat = BAMMRegisrtationStatus.Unknown;
				}
			}
			return ExtractIdFromUSN (usn, out idSiteController);
		}

		/// <summary>
		/// A byebye with a LOCATION token and a USN id; both must be present for a true result.
		/// </summary>
		bool IsMachineSigningOffMessage(string message, out string machineURL, out string machineId)
		{
			machineURL = "";
			machineId = "";

			if (!message.Contains(strNTS_SSDP_BYEBYE))
			{
				return false;
			}
			if (!this.ExtractValueAfterMarker (message, "LOCATION: ", ' ', out machineURL)) {
				return false;
			}

			string usn;
			if (!this.ExtractValueAfterMarker (message, "USN: ", ' ', out usn)) {
				return false;
			}
			return ExtractIdFromUSN (usn, out machineId);
		}

		bool ExtractValueAfterMarker(string text, string marker, char separator, out string value)
		{
			value = "";
			marker = marker.Trim (separator);
			string[] ss = text.Split (separator);
			bool found = false;
			foreach (string s in ss) {
				if (found) {
					value = s;
					break;
				} else {
					if (WelmeVio.Text.StringHelper.EqualWithInvariantCultureIgnoringCase(s, marker)) {
						found = true;
					}
				}
			}
			return !string.IsNullOrEmpty (value);
		}

		/// <summary>
		/// Takes the trimmed text after "uuid:" up to "::", so "uuid:abc::urn:x" gives "abc".
		/// Returns false when "uuid:" is missing, when "::" is missing, or when "::" comes first
		/// and the id is empty.
		/// </summary>
		bool ExtractIdFromUSN(string usn, out string id)
		{
			id = "";
			string marker = "uuid:";
			int ind = usn.IndexOf (marker);
			if (ind < 0)
			{
				return false;
			}
			string uuid = usn.Substring (ind + marker.Length).Trim ();
			ind = uuid.IndexOf ("::");
			if (ind > 0) {
				id = uuid.Substring (0, ind);
			}
			return !string.IsNullOrEmpty (id);
		}

		/// <summary>
		/// Machine-side receiver. It logs at most 1024 characters of the message with the thread
		/// id, then raises SiteControllerAdvertisement on that same thread only when the NOTIFY
		/// parses fully.
		/// </summary>
		void ReceiverForMachine(DateTime dtReceived,  string from, string to, string message)
		{
			if (IsMessageFromSiteController (message)) {
				EventLog.AlternateLog ("SSDP", string.Format ("BAI. Received from {0}: {1}. ThreadId={2}", from, message.Length > 1024 ? message.Substring (0, 1024) + "..." : message, System.Threading.Thread.CurrentThread.ManagedThreadId));
				string urlSiteController;
				string idSiteController;
				bool alive;
				BAMMRegisrtationStatus regStat;

				if (IsSiteControllerAdvertisement (message, out urlSiteController, out idSiteController, out alive, out regStat)) {
					this.OnSiteControllerAdvertisement (urlSiteController, idSiteController, alive, regStat);
				}
			}
		}

		/// <summary>
		/// Site controller receiver. A search query is answered by unicast to the sender unless it
		/// repeats the previous answered query. The same message is then checked separately for a
		/// machine byebye.
		/// </summary>
		void ReceiverForSiteController(DateTime dtReceived, string from, string to, string message)
		{
			if (IsMessageFromBA (message)) {
				EventLog.AlternateLog ("SSDP", string.Format ("SC. Received from {0}: {1}. ThreadId={2}", from, message.Length > 1024 ? message.Substring (0, 1024) + "..." : message, System.Threading.Thread.CurrentThread.ManagedThreadId));
				string baMachineId = "";
				if (IsSearchQueryForSiteController (message, out baMachineId)) {
					if (message == this.lastSearchQueryForSiteController_guardAgainsDublicates) {
						// this is diublicate - ignore
						this.lastSearchQueryForSiteController_guardAgainsDublicates = "";
					} else {
						string baMachineRegStat = "";
						if (!string.IsNullOrWhiteSpace (baMachineId)) {
							this.IneedToKnowBAmachineRegistrationStatus (baMachineId, out baMachineRegStat);
						}
						// from may include a port; SendIamSearchController strips it before the
						// unicast.
						this.SendIamSearchController(from, true, this.Url, this.Id, baMachineRegStat);
						this.lastSearchQueryForSiteController_guardAgainsDublicates = message;
					}
				}

				string toIP;
				string toId;
				if (IsMachineSigningOffMessage(message, out toIP, out toId)) {
					this.OnMachineSignedOff(toIP, toId);
				}
			}
		}

		/// <summary>
		/// Raises the event synchronously and converts the Status that handlers set to its enum
		/// name. The result is empty when there is no subscriber or no id, and the reply then
		/// carries no REGSTATS.
		/// </summary>
		void IneedToKnowBAmachineRegistrationStatus(string baMachineId, out string baMachineRegisrationStatus)
		{
			baMachineRegisrationStatus = "";

			if ((this.IneedToKnowBAmachineRegistrationStatusHandler != null) && (!string.IsNullOrWhiteSpace(baMachineId)))
			{
				var eventArg = new MachineRegisrationStatusEventArgs(baMachineId);
				this.IneedToKnowBAmachineRegistrationStatusHandler(this, eventArg);
				baMachineRegisrationStatus = eventArg.Status.ToString();
			}
		}

		void OnSiteControllerAdvertisement(string urlSiteController, string idSiteController, bool alive, BAMMRegisrtationStatus regStat)
		{
			// Copying the delegate to a local keeps the null check and the call on the same
			// handler list even if a subscriber detaches in between.
			EventHandler<SiteControllerAdvertisementEventArgs> h = this.SiteControllerAdvertisement;
			if (h != null)
			{
				h(this, new SiteControllerAdvertisementEventArgs(urlSiteController, idSiteController, alive, regStat));
			}
		}


		void OnMachineSignedOff(string machineURL, string machineId)
		{
			EventHandler<MachineSignedOffEventArgs> h = this.MachineSignedOff;
			if (h != null)
			{
				h(this, new MachineSignedOffEventArgs(machineURL, machineId));
			}
		}

		// Multicast Messages
		void BroadcastSearchForSiteControllers(string machineId)
		{
			// The machine id sits between "uuid:" and "::" in USN, which is exactly what
			// ExtractIdFromUSN on the site controller recovers.
			string messageToSend = string.Format("M-SEARCH * HTTP/1.1 HOST: 239.255.255.250:1900 {0} {1} USN: uuid:{2}::{3} MX: 3", strST_URN_BASiteController, strMAN_discover, machineId, strURN_BAMachine);
			this.ssdp.Broadcast(messageToSend);
		}

		void BroadcastIamSiteController(bool alive, string siteControllerURL, string siteControllerId)
		{
			string messageToSend = this.ComposeIamSiteControllerMessage(alive, siteControllerURL, siteControllerId);
			this.ssdp.Broadcast(messageToSend);
		}

		/// <summary>
		/// REGSTATS is added only when a status string is present; otherwise the plain NOTIFY is
		/// unicast.
		/// </summary>
		void SendIamSearchController(string toIP, bool alive, string siteControllerURL, string siteControllerId, string baMachineRegistrationStatus)
		{
			string messageToSend = "";
			if (string.IsNullOrWhiteSpace(baMachineRegistrationStatus))
			{
				messageToSend = this.ComposeIamSiteControllerMessage(alive, siteControllerURL, siteControllerId);
			}
			else
			{
				messageToSend = this.ComposeResponseToBA_IamSiteControllerMessage(alive, siteControllerURL, siteControllerId, baMachineRegistrationStatus);
			}
			var ip = ConvertStringToIPAddress(toIP);
			this.ssdp.SendTo(ip.ToString(), messageToSend); // unicast
		}

		string ComposeResponseToBA_IamSiteControllerMessage(bool alive, string siteControllerURL, string siteControllerId, string baMachineRegistrationStatus)
		{
			// REGSTATS is appended as the last token, so ExtractValueAfterMarker finds its value
			// right after "REGSTATS:".
			return ComposeIamSiteControllerMessage(alive, siteControllerURL, siteControllerId) + string.Format(" REGSTATS: {0}", baMachineRegistrationStatus);
		}

		string ComposeIamSiteControllerMessage(bool alive, string siteControllerURL, string siteControllerId)
		{
			// The URL must be a single token after "SERVER:" because parsing takes only the next
			// space-separated piece.
			return string.Format("NOTIFY * HTTP/1.1 HOST: 239.255.255.250:1900 {0} SERVER: {1} {2} USN: uuid:{3}::{4} CACHE-CONTROL: max-age=1900", alive ? strNTS_SSDP_ALIVE : strNTS_SSDP_BYEBYE, siteControllerURL, strNT_URN_BASiteController, siteControllerId, strURN_BASiteController);
		}

		void BroadcastIamMachineSigningOff(string machineURL, string machineId)
		{
			string messageToSend = ComposeIamMachineSigningOffMessage(machineURL, machineId);
			this.ssdp.Broadcast(messageToSend);
		}

		string ComposeIamMachineSigningOffMessage(string hostname,  string machineId)
		{
			// A machine puts its URL in LOCATION rather than SERVER, because
			// IsMachineSigningOffMessage reads LOCATION.
			return string.Format("NOTIFY * HTTP/1.1 HOST: 239.255.255.250:1900 {0} LOCATION: {1} {2} USN: uuid:{3}::{4} CACHE-CONTROL: max-age=1900",
			                     strNTS_SSDP_BYEBYE, hostname, strNT_URN_BAMachine, machineId, strURN_BAMachine);
		}
	}
}
