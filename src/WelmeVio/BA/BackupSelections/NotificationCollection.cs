/*
 * Keeps a backup job's notification settings of every kind in one persisted ArrayList, next to a
 * centralized-monitoring flag, both saved through the settings framework. The typed properties for
 * reminders, reports and maintenance read by filtering that list with "is" checks. They write by
 * removing every entry of their kind and then appending the new ones. The ICollection and
 * IEnumerable members pass straight through to the same list, so Count, CopyTo and enumeration see
 * all kinds mixed together in stored order.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using WelmeVio.Settings;
using WelmeVio.BA.Notifications;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// Stores all notification kinds in one persisted list; the typed properties filter it by kind.
    /// </summary>
    [Serializable, ClassSetting((ClassSectionType)6)]
    public class NotificationCollection : SettingsBase, System.Collections.ICollection
    {
        /// <summary>
        /// This is the only store for every notification kind. It is a setting, so the element
        /// types it holds decide what older saved jobs load into.
        /// </summary>
        [Setting]
        private ArrayList myNotifications;
        [Setting]
        private bool isCentralizedMonitoringEnabled;

        public bool IsCentralizedMonitoringEnabled
        {
            get { return isCentralizedMonitoringEnabled; }
            set { isCentralizedMonitoringEnabled = value; }
        }

        public WelmeVio.BA.Notifications.NotificationSettings[] MyNotifications
        {
            // A null list is replaced here; the constructors also set it, since other members
            // use myNotifications directly and would throw if it were null.
            get
            {
                if (myNotifications == null)
                {
                    myNotifications = new ArrayList();
                }
                // The returned array is a snapshot; editing it does not change the collection.
                return (WelmeVio.BA.Notifications.NotificationSettings[])myNotifications.ToArray(typeof(WelmeVio.BA.Notifications.NotificationSettings));
            }
            set
            {
                // A null value throws in AddRange after the list has already been cleared.
                myNotifications = new ArrayList();
                myNotifications.AddRange(value);
            }
        }

        public NotificationCollection()
        {
            myNotifications = new ArrayList();
        }

        /// <summary>
        /// This runs after the base constructor. A list that is still null at that point is
        /// replaced, so the other members can use myNotifications without a null check.
        /// </summary>
        public NotificationCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (myNotifications == null)
            {
                myNotifications = new ArrayList();
            }
        }

        public void AddNotification(NotificationSettings notification)
        {
            // Duplicates are not checked, so adding the same settings object twice stores two
            // entries.
            myNotifications.Add(notification);
        }

        public void RemoveNotification(NotificationSettings notification)
        {
            // ArrayList.Remove drops only the first entry that matches by Equals, and does nothing
            // when none matches.
            myNotifications.Remove(notification);
        }

        /// <summary>
        /// Matches the exact runtime type only, so subclasses are not returned, unlike the "is"
        /// checks in the typed properties.
        /// </summary>
        public NotificationSettings[] GetNotifications(Type selectionType)
        {
            ArrayList foundNotifications = new ArrayList();

            // Each element is cast to NotificationSettings by the foreach, so a stored object of
            // any other type throws InvalidCastException here.
            foreach (NotificationSettings notification in myNotifications)
            {
                // A null selectionType matches nothing, since GetType never returns null, and the
                // result is an empty array.
                if (notification.GetType() == selectionType)
                {
                    foundNotifications.Add(notification);
                }
            }

            return (NotificationSettings[])foundNotifications.ToArray(typeof(NotificationSettings));

        }

        public NotificationSettings[] GetNotifications()
        {
            // This returns the same snapshot as MyNotifications, so it also replaces a null list
            // with an empty one.
            return this.MyNotifications;
        }

        public ReminderNotificationSettings[] ReminderNotifications
        {
            get
            {
                ArrayList foundNotifications = new ArrayList();

                foreach (NotificationSettings notification in myNotifications)
                {
                    if (notification is ReminderNotificationSettings)
                    {
                        foundNotifications.Add(notification);
                    }
                }

                // Passing the element type to ToArray builds a typed array, and the "is" filter
                // above ensures every item fits. For example, [Reminder, Report, Reminder] gives a
                // two-item array.
                return (ReminderNotificationSettings[])foundNotifications.ToArray(typeof(ReminderNotificationSettings));
            }
            set
            {
                // Removes every entry of this kind, iterating a clone so the list can be changed
                // in the loop, then appends the new ones at the end, so the order of kinds
                // changes.
                ArrayList remindersToRemove = (myNotifications.Clone() as ArrayList);
                foreach (NotificationSettings notification in remindersToRemove)
                {
                    if (notification is ReminderNotificationSettings)
                    {
                        myNotifications.Remove(notification);
                    }
                }

                // A null value makes AddRange throw ArgumentNullException after the old reminders
                // have already been removed.
                myNotifications.AddRange(value);
            }
        }

        public ReportNotificationSettings[] ReportNotifications
        {
            get
            {
                ArrayList foundNotifications = new ArrayList();

                foreach (NotificationSettings notification in myNotifications)
                {
                    if (notification is ReportNotificationSettings)
                    {
                        foundNotifications.Add(notification);
                    }
                }

                return (ReportNotificationSettings[])foundNotifications.ToArray(typeof(ReportNotificationSettings));
            }
            set
            {
                // This works the same way as the reminder setter. For example, [Report A, Reminder
                // B] set to [Report C] becomes [Reminder B, Report C].
                ArrayList remindersToRemove = (myNotifications.Clone() as ArrayList);
                foreach (NotificationSettings notification in remindersToRemove)
                {
                    if (notification is ReportNotificationSettings)
                    {
                        myNotifications.Remove(notification);
                    }
                }

                // Passing an empty array just removes every report entry, while a null array
                // throws after that removal.
                myNotifications.AddRange(value);
            }
        }

        public MaintenanceNotificationSettings[] MaintenanceNotifications
        {
            get
            {
                ArrayList foundNotifications = new ArrayList();

                foreach (NotificationSettings notification in myNotifications)
                {
                    if (notification is MaintenanceNotificationSettings)
                    {
                        foundNotifications.Add(notification);
                    }
                }

                return (MaintenanceNotificationSettings[])foundNotifications.ToArray(typeof(MaintenanceNotificationSettings));
            }
            set
            {
                // This is the same remove-then-append pattern, limited to maintenance entries,
                // including any subclasses of that type.
                ArrayList remindersToRemove = (myNotifications.Clone() as ArrayList);
                foreach (NotificationSettings notification in remindersToRemove)
                {
                    if (notification is MaintenanceNotificationSettings)
                    {
                        myNotifications.Remove(notification);
                    }
                }

                myNotifications.AddRange(value);
            }
        }


        #region ICollection Members

        public void CopyTo(Array array, int index)
        {
            // Entries of every kind are copied in stored order, so the target array must be typed
            // to accept all of them.
            myNotifications.CopyTo(array, index);
        }

        public int Count
        {
            // This counts entries of every kind, so it can be larger than the length of any one
            // typed property.
            get { return myNotifications.Count; }
        }

        public bool IsSynchronized
        {
            get { return myNotifications.IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return myNotifications.SyncRoot; }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            // A typed setter, AddNotification or RemoveNotification that runs during enumeration
            // changes the list, and the enumerator then throws on its next move.
            return myNotifications.GetEnumerator();
        }

        #endregion
    }
}
