// Stands in for openstack.net (net.openstack, the OpenStack/Rackspace SDK no registry serves): the
// identity and the listing entries that 015's Rackspace Cloud Files provider reads.
namespace net.openstack.Core.Domain
{
	/// <summary>
	/// The account name and API key a provider signs in with.
	/// </summary>
	public class CloudIdentity
	{
		public string Username { get; set; }

		public string APIKey { get; set; }
	}

	/// <summary>
	/// One entry of an account's container listing.
	/// </summary>
	public class Container
	{
		public string Name { get; set; }

		public long Count { get; set; }

		public long Bytes { get; set; }
	}

	/// <summary>
	/// One entry of a container's object listing.
	/// </summary>
	public class ContainerObject
	{
		public string Name { get; set; }

		public long Bytes { get; set; }

		public string Hash { get; set; }
	}
}
