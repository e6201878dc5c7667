/*
 * Abstract base for recipient lists: each subclass reports its type and size and sends a
 * notification; recipient strings default to empty.
 */
using System;

using WelmeVio.Web.Mail;
using WelmeVio.Traverser;
using WelmeVio.Settings;

namespace WelmeVio.BA.Notifications
{
	[Serializable]
	public abstract class KeysListAncestor
	{
		#region Notification Members

		abstract public KeysListType KeysListType { get; }
		abstract public int Count { get; }
		abstract public void Send(Notification notification);

		#endregion

		public virtual string[] GetRecipientStrings()
		{
			return new string[0];
		}
	}
	
}
