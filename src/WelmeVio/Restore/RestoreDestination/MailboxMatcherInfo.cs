/*
 * Pairs each mailbox restore task with a destination mailbox and a restore flag, held in two
 * dictionaries keyed by the same task. A task must first be registered with AddTask or
 * AddTaskNoRestore, which fill both dictionaries together; the setters and IsRestoreRequired
 * expect that registration. For example, AddTaskNoRestore(t), then SetMailbox(t, m) and
 * EnableRestore(t), turns t into a normal restore task.
 */
using System.Collections.Generic;

using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.BA.IO.ExchangePicker.Helpers;

namespace WelmeVio.Restore.RestoreDestination
{
    public class MailboxMatcherInfo
    {
        Dictionary<MailboxRestoreTask, ExchangeMailbox> mailboxDict;
        Dictionary<MailboxRestoreTask, bool> restoreRequiredDict;

        public MailboxMatcherInfo()
            : base()
        {
            mailboxDict = new Dictionary<MailboxRestoreTask, ExchangeMailbox>();
            restoreRequiredDict = new Dictionary<MailboxRestoreTask, bool>();
        }

        public void AddTask(MailboxRestoreTask task, ExchangeMailbox mailbox)
        {
            // Dictionary.Add throws on a duplicate task, so each task can be registered once.
            mailboxDict.Add(task, mailbox);
            restoreRequiredDict.Add(task, true);
        }

        public void AddTaskNoRestore(MailboxRestoreTask task)
        {
            // A task registered this way has a null mailbox and a false restore flag.
            mailboxDict.Add(task, null);
            restoreRequiredDict.Add(task, false);
        }

        public void EnableRestore(MailboxRestoreTask task)
        {
            restoreRequiredDict[task] = true;
        }

        public void DisableRestore(MailboxRestoreTask task)
        {
            restoreRequiredDict[task] = false;
        }

        public bool IsRestoreRequired(MailboxRestoreTask task)
        {
            // Throws KeyNotFoundException for an unregistered task, whereas ShouldRestoreMailbox
            // returns false.
            return restoreRequiredDict[task];
        }

        public void SetMailbox(MailboxRestoreTask task, ExchangeMailbox mailbox)
        {
            mailboxDict[task] = mailbox;
        }

        public int TaskCount
        {
            get
            {
                return mailboxDict.Count;
            }
        }

        public ExchangeMailbox GetDestinationMailbox(MailboxRestoreTask task)
        {
            ExchangeMailbox mailbox;
            // An unknown task yields null.
            mailboxDict.TryGetValue(task, out mailbox);
            return mailbox;
        }

        public bool ShouldRestoreMailbox(MailboxRestoreTask task)
        {
            bool shouldRestore;
            restoreRequiredDict.TryGetValue(task, out shouldRestore);
            return shouldRestore;
        }

        public IEnumerable<MailboxRestoreTask> GetAllTasks()
        {
            // Enumeration is lazy, so adding tasks while iterating throws
            // InvalidOperationException.
            foreach (KeyValuePair<MailboxRestoreTask, ExchangeMailbox> kvp in mailboxDict)
            {
                yield return kvp.Key;
            }
        }
    }
}
