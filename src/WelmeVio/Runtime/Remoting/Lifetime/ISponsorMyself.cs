using System.Runtime.Remoting.Lifetime;

namespace WelmeVio.Runtime.Remoting.Lifetime
{
	/// <summary>
	/// A remote object that renews its own lease; the sponsorship manager registers it as a
	/// sponsor of itself.
	/// </summary>
	public interface ISponsorMyself : ISponsor
	{
	}
}
