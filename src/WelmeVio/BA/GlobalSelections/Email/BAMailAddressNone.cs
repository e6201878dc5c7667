/*
 * A single shared placeholder that means no recipient. It uses the localized "None" text as its
 * address and content type 0. Edit does nothing, and ToString shows only that label.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings; 
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.BA.GlobalSelections.Email
{
	[Serializable()]
	[WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Email)]
    public class BAMailAddressNone : BAMailAddress
	{
		[WelmeVio.Globalization.LocalizedSetting]
		static string lsNone = "None";

		/// <summary>
		/// Static initializers run in text order, so lsNone is already set when this instance
		/// passes it to the base constructor.
		/// </summary>
		private static readonly BAMailAddressNone instance =new BAMailAddressNone();

        private BAMailAddressNone()
            : base(lsNone, 0)
		{ }

        public BAMailAddressNone(SerializationInfo info, StreamingContext context)
            : base (info, context)
        { }

		public static BAMailAddressNone Instance
		{
			get
			{
				return BAMailAddressNone.instance;
			}
		}

		public override void Edit()
		{
		}
		public override string ToString()
		{
			return BAMailAddressNone.lsNone;
		}
	}
}
