/*
 * Wraps a PrinterAddress with a key from GlobalPrinterList, which holds these objects in its
 * persisted list and creates one for each newly found installed printer. Equals and GetHashCode go
 * by the address string, and that list's Remove relies on them to find entries to replace or drop.
 * Edit swaps the address through EditPrinterPopup while the key stays.
 */
using System;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Drawing.Printing;
using WelmeVio.Settings;

namespace WelmeVio.BA.GlobalSelections.Printer
{
	/// <summary>
	/// A Printer address that represents a location on a network that a printer has been added
	/// </summary>
	[Serializable()]
	public class BAPrinterAddress
	{
		private PrinterAddress printerAddress;
		private string key;

        public BAPrinterAddress(string printerAddress)
        {
            this.printerAddress = new PrinterAddress(printerAddress);
            // GetNextKey advances GlobalPrinterList's counter, so each construction uses up one
            // key.
            key = GlobalPrinterList.Instance.GetNextKey();
        }

        public string Address
        {
            get
            {
                return printerAddress.Address;
            }
        }

		public PrinterAddress PrinterAddress
		{
			get
			{
				return printerAddress;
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
			using(EditPrinterPopup popup = new EditPrinterPopup(this))
			{
				if(popup.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// Only OK replaces the address, taking the popup's text box contents. Equality
					// and GetHashCode then use the new string.
					printerAddress = new PrinterAddress(popup.Address);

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
            BAPrinterAddress ob = obj as BAPrinterAddress;

            if (ob == null) return false;

            return this.Equals(ob);
        }

		/// <summary>
		/// Lets a stored entry be matched against a bare PrinterAddress by its address string.
		/// </summary>
		public bool Equals(PrinterAddress printerAddress)
		{
			return printerAddress.Address == this.Address;
		}

		public bool Equals(BAPrinterAddress baPrinterAddress)
		{
			return baPrinterAddress.Address == this.Address;
		}

		public override int GetHashCode()
		{
			return Address.GetHashCode();
		}

		public static bool operator ==(BAPrinterAddress a, BAPrinterAddress b)
		{
			if(System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			if(((object) a == null) || ((object) b == null))
			{
				return false;
			}

			return a.PrinterAddress.Equals(b.PrinterAddress);
		}

		public static bool operator !=(BAPrinterAddress a, BAPrinterAddress b)
		{
			return !(a == b);
		}

	}
}
