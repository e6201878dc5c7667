using System;
using System.Security.Cryptography;
using System.Text;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// Names one machine: a hash of its network name, as hex. An unlock key issued for a machine
	/// carries its identifier, and is valid only where the identifier is this machine's.
	/// </summary>
	[Serializable]
	public class MachineIdentifier
	{
		private readonly string identifier;

		public MachineIdentifier(string identifier)
		{
			if (identifier == null)
				throw new ArgumentNullException("identifier");
			this.identifier = identifier.Trim().ToUpperInvariant();
		}

		public static MachineIdentifier ThisMachineIdentifier
		{
			get
			{
				using (SHA256 sha = SHA256.Create())
				{
					byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
					return new MachineIdentifier(BitConverter.ToString(hash).Replace("-", String.Empty));
				}
			}
		}

		public bool IsValidOnThisMachine()
		{
			return identifier == ThisMachineIdentifier.identifier;
		}

		public override string ToString()
		{
			return identifier;
		}
	}
}
