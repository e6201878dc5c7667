using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Runtime.InteropServices;

namespace WelmeVio.SupportedApplications
{
	/// <summary>
	/// Windows networking names: the domains (and workgroups) the network browser lists, and a
	/// domain's primary domain controller.
	/// </summary>
	public static class Winnt
	{
		private const int DS_PDC_REQUIRED = 0x00000080;
		private const int DS_RETURN_DNS_NAME = 0x40000000;
		private const int ERROR_NO_SUCH_DOMAIN = 1355;
		private const int ERROR_INVALID_DOMAINNAME = 1212;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct DOMAIN_CONTROLLER_INFO
		{
			public string DomainControllerName;
			public string DomainControllerAddress;
			public uint DomainControllerAddressType;
			public Guid DomainGuid;
			public string DomainName;
			public string DnsForestName;
			public uint Flags;
			public string DcSiteName;
			public string ClientSiteName;
		}

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int DsGetDcName(string computerName, string domainName, IntPtr domainGuid, string siteName, int flags, out IntPtr domainControllerInfo);

		[DllImport("netapi32.dll")]
		private static extern int NetApiBufferFree(IntPtr buffer);

		/// <summary>
		/// The primary domain controller of the domain (of this computer's domain for null), its
		/// name without leading backslashes.
		/// </summary>
		/// <exception cref="NoDomainException">No such domain, or this computer is in none.</exception>
		/// <exception cref="InvalidDomainNameException">The name is not a valid domain name.</exception>
		/// <exception cref="Win32Exception">Any other failure.</exception>
		public static string GetPDC(string domain)
		{
			IntPtr buffer;
			int result = DsGetDcName(null, string.IsNullOrEmpty(domain) ? null : domain, IntPtr.Zero, null, DS_PDC_REQUIRED | DS_RETURN_DNS_NAME, out buffer);
			try
			{
				if (result == ERROR_NO_SUCH_DOMAIN)
					throw new NoDomainException(string.Format("No domain controller found for domain '{0}'", domain));
				if (result == ERROR_INVALID_DOMAINNAME)
					throw new InvalidDomainNameException(string.Format("'{0}' is not a valid domain name", domain));
				if (result != 0)
					throw new Win32Exception(result);
				DOMAIN_CONTROLLER_INFO info = (DOMAIN_CONTROLLER_INFO)Marshal.PtrToStructure(buffer, typeof(DOMAIN_CONTROLLER_INFO));
				return info.DomainControllerName.TrimStart('\\');
			}
			finally
			{
				if (buffer != IntPtr.Zero)
					NetApiBufferFree(buffer);
			}
		}

		/// <summary>
		/// The domains the network browser lists.
		/// </summary>
		public static string[] EnumerateDomains()
		{
			return EnumerateDomains(false);
		}

		/// <summary>
		/// The names the network browser lists (WinNT: provider); with includeWorkgroups false only
		/// those that have a domain controller.
		/// </summary>
		public static string[] EnumerateDomains(bool includeWorkgroups)
		{
			List<string> names = new List<string>();
			using (DirectoryEntry network = new DirectoryEntry("WinNT:"))
			{
				foreach (DirectoryEntry child in network.Children)
				{
					using (child)
					{
						if (includeWorkgroups || HasDomainController(child.Name))
							names.Add(child.Name);
					}
				}
			}
			return names.ToArray();
		}

		private static bool HasDomainController(string domain)
		{
			try
			{
				GetPDC(domain);
				return true;
			}
			catch (Exception e) when (e is NoDomainException || e is InvalidDomainNameException || e is Win32Exception)
			{
				return false;
			}
		}
	}
}
