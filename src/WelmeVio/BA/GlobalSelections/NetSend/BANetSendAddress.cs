/*
 * Wraps a NetSendAddress together with a Key taken from NetSendList when the object is built, and
 * lets the user replace the address through EditNetSendPopup. Equality, hashing and ToString all
 * go by the address string, and the key stays fixed across edits.
 */
using System;
using WelmeVio.Net;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.BA.GlobalSelections;

namespace WelmeVio.BA.GlobalSelections.NetSend
{
	/// <summary>
	/// A Net Send address that represents a member of a Membership settings collection.
	/// </summary>
	[Serializable()]
	public class BANetSendAddress
	{
		private NetSendAddress netSendAddress;
		private string key;

        public BANetSendAddress(string address)
        {
            netSendAddress = new NetSendAddress(address);
            // The key is taken once, here. Edit never changes it, so it keeps naming this entry
            // after the address is replaced.
            key = NetSendList.Instance.GetNextKey();
        }

        public string Address
        {
            get
            {
                return netSendAddress.Address;
            }
        }

		public NetSendAddress NetSendAddress
		{
			get
			{
				return netSendAddress;
			}
		}

		public string Key
		{
			get
			{
				return key;
			}
		}

		public bool Edit()
		{
			using(EditNetSendPopup popup = new EditNetSendPopup(this))
			{
				if(popup.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// Only an OK result replaces the wrapped address, using the popup's text as it
					// stands. Cancel leaves the address as it was.
					netSendAddress = new NetSendAddress(popup.Address);

					return true;
				}
				else
				{
					return false;
				}
			}
		}

        public override string ToString()
        {
            return Address;
        }

        public override bool Equals(object obj)
        {
            BANetSendAddress ob = obj as BANetSendAddress;

            if (ob == null) return false;

            return this.Equals(ob);
        }

		/// <summary>
		/// Two entries with the same address string are equal even when their keys differ.
		/// </summary>
		public bool Equals(BANetSendAddress baNetSendAddress)
		{
			return baNetSendAddress.Address == this.Address;
		}

		public override int GetHashCode()
		{
			return Address.GetHashCode();
		}

		public static bool operator ==(BANetSendAddress a, BANetSendAddress b)
		{
			if(System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			if(((object) a == null) || ((object) b == null))
			{
				return false;
			}

			return a.NetSendAddress == b.NetSendAddress;
		}

		public static bool operator !=(BANetSendAddress a, BANetSendAddress b)
		{
			return !(a == b);
		}
	}
}
