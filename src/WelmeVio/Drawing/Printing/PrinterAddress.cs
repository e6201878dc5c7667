/*
 * Wraps a printer address string and gives it value equality that ignores letter case, so Equals,
 * == and != treat two addresses differing only in case as the same.
 */
using System;

namespace WelmeVio.Drawing.Printing
{
	[Serializable]
	public class PrinterAddress
	{
		private string address;

		#region Constructor
		public PrinterAddress(string address)
		{
			this.address = address;
		}
		#endregion

		#region Public Properties
		public string Address
		{
			get { return address; }
		}
		#endregion

        #region Object overrides

        public override string ToString()
		{
			return Address;
		}

		public override bool Equals(object obj)
		{
			PrinterAddress a = obj as PrinterAddress;

			if (a == (PrinterAddress)null)
				return false;

			if (a.Address.ToLower() != Address.ToLower())
				return false;

			return true;
		}

		public static bool operator== (PrinterAddress a, PrinterAddress b)
		{
			// Casting to object compares references, so the same instance or two nulls match
			// before any property is read.
			if ((object)a == (object)b)
				return true;

			if ((object) a == null || (object) b == null)
				return false;

			// Two null addresses match; otherwise "Office" and "OFFICE" both lower to "office" and
			// compare equal.
			return ( a.Address == b.Address || ( a.Address != null && b.Address != null && a.Address.ToLower() == b.Address.ToLower() ) );
		}

		public static bool operator !=(PrinterAddress a, PrinterAddress b)
		{
			return !(a == b );
		}

		public override int GetHashCode()
		{
			// Hashes the lowered text so objects that Equals calls equal land in the same hash
			// bucket.
			return address.ToLower().GetHashCode();
		}
        #endregion
    }
}
