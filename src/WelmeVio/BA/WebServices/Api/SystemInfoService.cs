/*
 * Answers GET /machines/{MachineId}/systeminfo with facts about the local installation and
 * operating system. Version numbers come from BasicPreferences, edition and beta flags from their
 * singletons, OS details from WindowsInfo, and the culture from the handling thread. Results are
 * cached under the machine id with a long expiry. LastModified is pinned to the web service's
 * creation time, so a cached answer is treated as unchanged for as long as the service runs.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Hosting;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.ComponentModel;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.ServiceHost;
using WelmeVio.Preferences;
using WelmeVio.Software;
using System.Threading;
using WelmeVio.BA.Core;	
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.SupportedApplications;
using WelmeVio.BA.Helpers;
using System.Management;
using Microsoft.Win32;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Request DTO. MachineId selects the machine; UseShortTimeout and KnownReachableOnly are
	/// declared with their shared API-member attributes.
	/// </summary>
	[Authenticate]
	[Route("/machines/{MachineId}/systeminfo", "GET", Summary="Get system information", Notes="Get information about the operating system and PrineRex installation.")]
	[MachineNotFoundApiResponse]
	public class SystemInfo : IHasMachineId, IReturn<SystemInfoResponse>
	{
		[MachineIdApiMember]
		public string MachineId { get; set; }
		
		[UseShortTimeoutApiMember]
		public bool UseShortTimeout { get; set; }

		[KnownReachableOnlyApiMember]
		public bool KnownReachableOnly { get; set; }
	}
	
	/// <summary>
	/// Response DTO. Every value is filled in ProcessGet; ResponseStatus carries error details.
	/// </summary>
	public class SystemInfoResponse : IHasResponseStatus, IHasPrineRexVersion
	{
		[ResponseStatusDescription]
		public ResponseStatus ResponseStatus { get; set; }
		
		[Description("Version of PrineRex installed")]
		public string PrineRexVersion { get; set; }
		
		[Description("PrineRex build number")]
		public string PrineRexInternalVersion { get; set; }
		
		[Description("Is this a beta version of PrineRex?")]
		public bool IsBetaVersion { get; set; }
		
		[Description("What edition is the installed software")]
		public string SoftwareEdition { get; set; }
		
		[Description("Windows version")]
		public string WindowsVersion { get; set; }
		
		[Description("Windows major version number")]
		public int MajorVersion { get; set; }

		[Description("Windows minor version number")]
		public int MinorVersion { get; set; }
		
		[Description("Is this machine running a 64-bit OS?")]
		public bool Is64Bit { get; set; }
		
		[Description("Is this machine running Windows Small Business Server?")]
		public bool IsSBS { get; set; }

		[Description("Is this machine running a server version of Windows?")]
		public bool IsServer { get; set; }

		[Description("Is this machine running Windows Server Core?")]
		public bool IsCoreOnly { get; set; }

		[Description("Service pack major version")]
		public int ServicePackMajorVersion { get; set; }
		
		[Description("Service pack minor version")]
		public int ServicePackMinorVersion { get; set; }

		[Description("Computer name")]
		public string ComputerName { get; set; }
		
		[Description("Computer culture")]
		public string Culture { get; set; }
		

	}

	public class SystemInfoService :
		RoutableRestServiceBase<SystemInfo, SystemInfoResponse>
	{

		/// <summary>
		/// Builds the response in one pass from process-wide singletons. The request's fields are
		/// not read here; MachineId matters only for routing and the cache key.
		/// </summary>
		protected sealed override SystemInfoResponse ProcessGet(SystemInfo request)
		{
			var bp = BasicPreferences.GetInstance();
			IWindowsInfo wi = WindowsInfo.Instance;
			// MajorVersion, MinorVersion and the service-pack numbers come from OSVersionInfo,
			// while WindowsVersion is the string form of WindowsInfo's own value. Culture is the
			// name of the current thread's culture at the time of the request.
			return new SystemInfoResponse
			{
				PrineRexVersion = bp.VersionNumber,
				PrineRexInternalVersion = bp.InternalVersion,
				IsBetaVersion = WelmeVio.Licensing.BetaVersion.Instance.IsBetaVersion,
				SoftwareEdition = WelmeVio.Software.Software.Instance.Edition,
				WindowsVersion = wi.WindowsVersion.ToString(),
				MajorVersion = wi.OSVersionInfo.Version.Major,
				MinorVersion = wi.OSVersionInfo.Version.Minor,
				Is64Bit = wi.Is64Bit,
				IsSBS = wi.IsSBS,
				IsServer = wi.IsServer,
				IsCoreOnly = wi.IsCoreOnly,
				ServicePackMajorVersion = wi.OSVersionInfo.ServicePackMajor,
				ServicePackMinorVersion = wi.OSVersionInfo.ServicePackMinor,
				ComputerName = MachineNameHelper.GetDefaultComputerName(),
				Culture = Thread.CurrentThread.CurrentCulture.Name
			};
		}
		
		#region Links
		
		/// <summary>
		/// Builds the GET link for a machine's system info by filling only MachineId and asking the
		/// request for its link.
		/// </summary>
		public static Link Link(MachineId machineId)
		{
			return new SystemInfo {MachineId = machineId}.GetLink();
		}

		#endregion

		protected override RestServiceBase<SystemInfo, SystemInfoResponse>.HelperBase RestServiceHelper
		{
			get
			{
				return new Helper();
			}
		}
		
		public class Helper
			: WelmeVio.WebServices.RestServiceBase<SystemInfo, SystemInfoResponse>.HelperBase
		{
			/// <summary>
			/// Caching is switched on for this service, unlike helpers that leave CacheIsEnabled as
			/// inherited.
			/// </summary>
			public override bool CacheIsEnabled
			{
				get { return true;}
			}
			
			/// <summary>
			/// The cache key is the machine id alone, so the other request flags share one entry
			/// per machine.
			/// </summary>
			protected override IEnumerable<string> GetKeyFields(SystemInfo request)
			{
				return CollectKeys(request.MachineId);
			}
			
			public override TimeSpan? CacheExpiryTimeSpan(SystemInfo request)
			{
				return CacheExpiry.Long;
			}

			/// <summary>
			/// Returns the service creation time whatever the request, because this data is not
			/// expected to change while the service runs.
			/// </summary>
			public override WelmeVio.Functional.Maybe<DateTime> LastModified(SystemInfo request, bool forResponse)
			{
				return WebService.Instance.ServiceCreateTime;
			}
		}


	}
}
