/*
 * Holds the folder destinations a notification is written to as a file, kept in a
 * settings-persisted array. Add appends only items that Contains does not already find. Send
 * renders the notification once per usable destination, as HTML or plain text depending on that
 * destination's FileType. It then hands the subject, destination and content to the daemon proxy's
 * SaveFile, which uses the subject as the file name.
 */
using System;
using System.Collections;

using WelmeVio.Traverser;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.GlobalSelections.File;
using WelmeVio.Collections;
using WelmeVio.Globalization;
using WelmeVio.Preferences;
using WelmeVio.Settings;

namespace WelmeVio.BA.Notifications
{
    /// <summary>
    /// Summary description for FileNotificationDestinationsList.
    /// </summary>
    [Serializable]
    public class FileNotificationDestinationsList : KeysListAncestor
    {
        #region Settings

        /// <summary>
        /// Marked [Setting], so this array is saved and restored with the notification settings. It
        /// starts out empty, never null, when built through the default constructor.
        /// </summary>
        [Setting]
        private FileNotificationDestination[] recipients;

        public FileNotificationDestination[] Recipients
        {
            get { return this.recipients; }
            set { this.recipients = value; }
        }

        #endregion

        public FileNotificationDestinationsList()
        {
            this.recipients = new FileNotificationDestination[0];
        }

        #region Static common local strings

        static FileNotificationDestinationsList()
        {
            LocalizedSettings.Load(typeof(FileNotificationDestinationsList));
        }

        #endregion

        #region Abstract members

        public override int Count
        {
            get { return this.recipients.Length; }
        }

        public override KeysListType KeysListType
        {
            get { return KeysListType.File; }
        }

        #endregion 

        /// <summary>
        /// Contains compares with ==, so an item equal to one already stored is silently ignored.
        /// Otherwise the item is appended by copying into an array one slot longer.
        /// </summary>
        public void Add(FileNotificationDestination item)
        {
            if (!this.Contains(item))
            {			
                FileNotificationDestination[] keysCopy = new FileNotificationDestination[this.recipients.Length + 1];
                this.recipients.CopyTo(keysCopy, 0);
                keysCopy[this.recipients.GetUpperBound(0) + 1] = item;
                this.recipients = keysCopy;
            }
        }

        /// <summary>
        /// Lists every destination, including ones with an empty address that GetFileAddresses and
        /// Send would skip.
        /// </summary>
        public override string[] GetRecipientStrings()
        {
            var result = new string[Recipients.Length];
            var i = 0;
            foreach (var fileDestination in Recipients)
            {
                result[i++] = fileDestination.Address.ToString();
            }
            return result;
        }

        /// <summary>
        /// Filters out null entries and entries whose address text is empty. The ArrayList capacity
        /// is only a starting size.
        /// </summary>
        public FileNotificationDestination[] GetFileAddresses()
        {
            var multis = new ArrayList(this.recipients.Length);
            foreach(FileNotificationDestination destination in Recipients)
            {
                if(destination != null && destination.Address.ToString() != string.Empty)
                {
                    multis.Add(destination);
                }
            }

            return (FileNotificationDestination[])multis.ToArray(typeof(FileNotificationDestination));
        }

        #region Overrides

        /// <summary>
        /// The subject is read once and reused as the file title for every destination. Content is
        /// rendered again for each destination, so two HTML destinations call ToHTML twice.
        /// </summary>
        public override void Send(Notification notification)
        {
            var title = notification.ToSubject();
            foreach (var dest in GetFileAddresses())
            {
                string content;
                if(FileNotificationType.HTML == dest.FileType)
                {
                    content = notification.ToHTML();
                }
                else
                {
                    content = notification.ToPlainText();
                }
                FlexibleBADaemonProxy.Instance.Notifications.SaveFile(title, dest, content);
            }
        }

        #endregion

        public bool Contains(FileNotificationDestination item)
        {
            foreach(var contained in this.recipients)
            {
                if(contained == item)
                {
                    return true;
                }
            }
            return false;
		}
	}
}
