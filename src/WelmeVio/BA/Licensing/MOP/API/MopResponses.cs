using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelmeVio.BA.Licensing.MOP.API {
	/// <summary>
	/// The answer to a licensing portal request; Success is false when the portal refused it or
	/// could not be reached, and Message then says why. Its JSON (the Web API's answers) names
	/// the properties, not the backing fields a [Serializable] type would give.
	/// </summary>
	[Serializable, JsonObject]
	public class MopResponse {
		public bool Success { get; set; }
		public string Message { get; set; }
	}

	/// <summary>
	/// A request to the licensing portal that is answered by a TResponse. Requests are kept
	/// (persisted as JSON) until they are sent.
	/// </summary>
	[Serializable]
	public abstract class MopRequest<TResponse> : IMopRequest where TResponse : MopResponse {
		public string InstallGuid { get; set; }
		public virtual bool DiscardOnProcessingFailure { get { return false; } }
		public bool IsPersistable { get; set; }

		public WelmeVio.Threading.IPersistableItem FromJson(string json) {
			return (WelmeVio.Threading.IPersistableItem) JsonConvert.DeserializeObject(json, GetType());
		}
	}

	[Serializable]
	public class MopClient {
		public int Id { get; set; }
		public string Name { get; set; }
	}

	[Serializable]
	public class MopSite {
		public int Id { get; set; }
		public string Name { get; set; }
	}

	[Serializable]
	public class MopAuthorizeResponse : MopResponse {
		public List<MopClient> Clients { get; set; }
	}

	[Serializable]
	public class MopAddClientResponse : MopResponse {
		public int Id { get; set; }
		public List<MopSite> Clients { get; set; }
	}

	[Serializable]
	public class MopAddSiteResponse : MopResponse {
		public int SiteId { get; set; }
		public List<MopSite> Sites { get; set; }
	}

	[Serializable]
	public class MopGetSitesForClientResponse : MopResponse {
		public int ClientId { get; set; }
		public List<MopSite> Sites { get; set; }
	}

	[Serializable]
	public class MopGetClientsResponse : MopResponse {
	}

	[Serializable]
	public class MopGetAccountClientSitesTreeResponse : MopResponse {
	}

	[Serializable]
	public class MopGetSkusResponse : MopResponse {
	}

	[Serializable]
	public class MopRenewTokenResponse : MopResponse {
	}

	[Serializable]
	public class MopPingResponse : MopResponse {
	}

	/// <summary>
	/// The licence state the portal reports for this installation.
	/// </summary>
	[Serializable]
	public class MopLicenseInfo : MopResponse {
	}
}
