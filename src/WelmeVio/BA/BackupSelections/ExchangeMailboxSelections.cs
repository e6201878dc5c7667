/*
 * Holds the Exchange mailbox selections of a backup, one ExchangeMailboxSelection per server, on
 * the list inherited from BackupSelectionsBase. It answers whether any of them is in use and which
 * one belongs to a given server name. Lookups by name compare exactly, while removal ignores
 * letter case.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;

namespace WelmeVio.BA.BackupSelections
{
    [Serializable, ClassSetting((ClassSectionType)6)]
    public class ExchangeMailboxSelections : BackupSelectionsBase
    {
        [NonSetting]
        public static readonly ExchangeMailboxSelections Empty = new ExchangeMailboxSelections();

        public ExchangeMailboxSelections() { }

        public ExchangeMailboxSelections(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public bool IsActive
        {
            get
            {
                // An empty list returns false; a selection counts when it is flagged active or
                // backs up public folders, even with no mailboxes chosen.
                foreach (ExchangeMailboxSelection selection in base.selections)
                {
                    if (selection.IsActive || selection.BackupPublicFolders)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool TryGetExchangeMailboxSelectionByServerName(string serverName, out ExchangeMailboxSelection result)
        {
            foreach (ExchangeMailboxSelection sel in selections)
            {
                // Exact, case-sensitive comparison; the first server with a matching name wins.
                if (sel.ServerName == serverName)
                {
                    result = sel;
                    return true;
                }
            }

            result = null;
            return false;
        }

        public ExchangeMailboxSelection GetExchangeMailboxSelectionByServername(string serverName)
        {
            foreach (ExchangeMailboxSelection sel in selections)
                if (sel.ServerName == serverName)
                    return sel;
            return null;
        }

        public void RemoveByServerName(string serverName)
        {
            for (int i = 0; i < this.selections.Count; i++)
            {
                // Both names are upper-cased before comparing, so "ex01" removes "EX01"; the break
                // stops after the first match.
                if (((ExchangeMailboxSelection)selections[i]).ServerName.ToUpper() == serverName.ToUpper())
                {
                    this.selections.RemoveAt(i);
                    break;
                }
            }
        }
    }
}
