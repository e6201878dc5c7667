using System;

namespace WelmeVio.Net
{
	/// <summary>
	/// A Net Send recipient: a user or machine name. Names compare without regard to case.
	/// </summary>
	[Serializable()]
	public class NetSendAddress
	{
		private string address;

		public NetSendAddress(string address)
		{
			this.address = address;
		}

		public string Address
		{
			get { return address; }
		}

		public override bool Equals(object obj)
		{
			NetSendAddress other = obj as NetSendAddress;
			return other != null && string.Equals(address, other.address, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return (address ?? string.Empty).ToUpperInvariant().GetHashCode();
		}

		public static bool operator ==(NetSendAddress a, NetSendAddress b)
		{
			if (ReferenceEquals(a, b)) return true;
			if ((object)a == null || (object)b == null) return false;
			return a.Equals(b);
		}

		public static bool operator !=(NetSendAddress a, NetSendAddress b)
		{
			return !(a == b);
		}

		public override string ToString()
		{
			return address;
		}
	}
}
