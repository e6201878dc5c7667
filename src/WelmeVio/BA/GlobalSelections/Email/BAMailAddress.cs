/*
 * A recipient entry for mail notifications that wraps a MailAddress together with a key. Both
 * value constructors take the key from GlobalEmailList.Instance.GetNextKey(), so the first one
 * built also runs GlobalEmailList's static constructor. Edit opens a dialog and writes the results
 * back into the wrapped MailAddress. Equality and hashing look only at the address, ignoring case,
 * and at the content type, so two entries with different names or keys can be equal.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings; 
using System.Windows.Forms;
using WelmeVio.Web.Mail;
using WelmeVio.Globalization;

namespace WelmeVio.BA.GlobalSelections.Email
{
	[Serializable()]
	[WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Email)]
	public class BAMailAddress : WelmeVio.Settings.SettingsBase
	{
		[WelmeVio.Settings.Setting]
		private MailAddress mailAddress;

		[WelmeVio.Settings.Setting]
		private string key;

		[WelmeVio.Settings.ObsoleteSetting]
		private MailContentType mailContentType;

		public BAMailAddress (string emailAddress, MailContentType contentType)
		{
			mailAddress = new MailAddress(emailAddress);
			mailAddress.ContentType = contentType;
			// The key has the form counter plus "." plus four random digits, for example "3.0417",
			// and Edit never changes it.
			key = GlobalEmailList.Instance.GetNextKey();
		}

		/// <summary>
		/// The chained constructor runs first, so the key is drawn and the content type set before
		/// the name is applied.
		/// </summary>
		public BAMailAddress (string emailAddress, string name, MailContentType contentType) : this(emailAddress, contentType)
		{
			mailAddress.Name = name;            
		}

        public BAMailAddress(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

		public MailAddress MailAddress
		{
			get	{	return this.mailAddress;	}
		}

		public string Name
		{
			get	{	return this.mailAddress.Name;	}
		}

		public string EmailAddress
		{
			get	{	return this.mailAddress.EmailAddress;	}
		}
		
		public MailContentType MailContentType
		{
			get	{	return this.mailAddress.ContentType;	}
		}

		public string Key
		{
			get	
			{	
				return key;
			}
		}

		public virtual void Edit()
		{
			// The dialog is disposed on exit and fields change only on OK; changing the address or
			// content type here also changes what Equals and GetHashCode return for this entry.
			using (EditEmailPopup editEmail = new EditEmailPopup(this)) {
				if (editEmail.ShowDialog() == DialogResult.OK) {
					mailAddress.EmailAddress = editEmail.EmailAddress;
					mailAddress.Name = editEmail.NameOfRecipient;
					mailAddress.ContentType = editEmail.MailContentType;
				}
			}
		}
		
		/// <summary>
		/// implements equals function so that Email addresses that point to the same location are treated as equal
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			BAMailAddress ma = obj as BAMailAddress;
			if ((object)ma == null) {
				return false;
			}
			if (ma.EmailAddress.ToLower() != this.EmailAddress.ToLower()) {
				return false;
			}
			if (ma.MailContentType != this.MailContentType) {
				return false;
			}
			return true;
		}

		public bool Equals(BAMailAddress mailAddress)
		{
			// The argument must not be null, because its EmailAddress is read directly.
			if (mailAddress.EmailAddress.ToLower() != this.EmailAddress.ToLower()) {
				return false;
			}
			if (mailAddress.MailContentType != this.MailContentType) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// returns true if the MailAddresses have the same EmailAddress property
		/// </summary>
		/// <param name="mailAddress"></param>
		/// <returns></returns>
		public bool EqualsByEmailAddress(BAMailAddress mailAddress)
		{
			// Unlike Equals, the content type is not compared here.
			return this.EmailAddress.ToLower() == mailAddress.EmailAddress.ToLower();
		}

		public override int GetHashCode()
		{
			return (((int)this.MailContentType).ToString() + this.EmailAddress.ToLower()).GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0} <{1}> - {2}", this.mailAddress.Name, this.mailAddress.EmailAddress, LocalizedEnums.ToString(this.MailContentType));
		}
	}
}
