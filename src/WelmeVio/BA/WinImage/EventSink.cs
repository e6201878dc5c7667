/*
 * Lets the caller report phase changes and progress to listeners through events for preparation,
 * VSS, each drive, deleted items, compacting, system state, virtual machines, overall progress and
 * questions. Each internal Notify method raises one event and skips it when no handler is
 * attached. It also swallows any exception a handler throws, so a failing listener never
 * propagates an error back to the caller.
 */
using System;

using WelmeVio.Logging;

namespace WelmeVio.BA.WinImage
{
    [Serializable]
    public class EventSink
    {
        /// <summary>
        /// Needs no setup: every event starts with no handlers, so each Notify call is a no-op
        /// until someone subscribes.
        /// </summary>
        public EventSink()
        {
        }

        public event StartedEventHandler StartPrepareForBackup;

        public event CompletedEventHandler CompletePrepareForBackup;

        public event StartedEventHandler StartVSS;

        public event CompletedEventHandler CompleteVSS;

        public event ItemStartedEventHandler StartDrive;

        public event ItemCompletedEventHandler CompleteDrive;

        public event ItemProgressHandler ProgressDrive;

        public event ItemStartedEventHandler StartDeletedItems;

        public event ItemProgressHandler ProgressCompacting;

        public event StartedEventHandler StartSystemState;

        public event CompletedEventHandler CompleteSystemState;

        /// <summary>
        /// Unlike the drive and virtual-machine progress events, this one carries only a progress
        /// value and no item name.
        /// </summary>
        public event Action<int> ProgressSystemState;

        public event ProgressAvailableEventHandler ProgressAvailable;

        public event QuestionAskedHandler QuestionAsked;

        public event ItemStartedEventHandler StartVirtualMachine;

        public event ItemCompletedEventHandler CompleteVirtualMachine;

        public event ItemProgressHandler ProgressVirtualMachine;

        /// <summary>
        /// A multicast delegate stops at the first handler that throws, so later handlers are not
        /// called for that notification, and the exception itself is discarded.
        /// </summary>
        internal void NotifyStartPrepareForBackup()
        {
            try
            {
                if (StartPrepareForBackup != null) StartPrepareForBackup.Invoke();
            }
            catch
            {

            }
        }

        internal void NotifyCompletePrepareForBackup(CompletedStatusEnum status)
        {
            try
            {
                if (CompletePrepareForBackup != null) CompletePrepareForBackup.Invoke(status);
            }
            catch
            {

            }
        }

        internal void NotifyStartVSS()
        {
            try
            {
                if (StartVSS != null) StartVSS.Invoke();
            }
            catch
            {

            }
        }

        internal void NotifyCompleteVSS(CompletedStatusEnum status)
        {
            try
            {
                if (CompleteVSS != null) CompleteVSS.Invoke(status);
            }
            catch
            {

            }
        }

        internal void NotifyStartDrive(string drive)
        {
            try
            {
                if (StartDrive != null) StartDrive.Invoke(drive);
            }
            catch
            {

            }
        }

        internal void NotifyCompleteDrive(string drive, CompletedStatusEnum status)
        {
            try
            {
                if (CompleteDrive != null) CompleteDrive.Invoke(drive, status);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Drive names, virtual machine names and progress values are passed through as given, with
        /// no check on format or range.
        /// </summary>
        internal void NotifyProgressDrive(string drive, int progress)
        {
            try
            {
                if (ProgressDrive != null) ProgressDrive.Invoke(drive, progress);
            }
            catch
            {

            }
        }

        internal void NotifyStartVirtualMachine(string vm)
        {
            try
            {
                if (StartVirtualMachine != null) StartVirtualMachine.Invoke(vm);
            }
            catch
            {

            }
        }

        internal void NotifyCompleteVirtualMachine(string vm, CompletedStatusEnum status)
        {
            try
            {
                if (CompleteVirtualMachine != null) CompleteVirtualMachine.Invoke(vm, status);
            }
            catch
            {

            }
        }

        internal void NotifyProgressVirtualMachine(string vm, int progress)
        {
            try
            {
                if (ProgressVirtualMachine != null)
                    ProgressVirtualMachine.Invoke(vm, progress);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Uses the same item-started handler type as StartDrive, with the drive name as its item.
        /// </summary>
        internal void NotifyStartDeletedItems(string drive)
        {
            try
            {
                if (StartDeletedItems != null) StartDeletedItems.Invoke(drive);
            }
            catch
            {

            }
        }

        internal void NotifyProgressCompacting(string drive, int progress)
        {
            try
            {
                if (ProgressCompacting != null) ProgressCompacting.Invoke(drive, progress);
            }
            catch
            {

            }
        }

        internal void NotifyStartSystemState()
        {
            try
            {
                if (StartSystemState != null) StartSystemState.Invoke();
            }
            catch
            {

            }
        }

        internal void NotifyCompleteSystemState(CompletedStatusEnum status)
        {
            try
            {
                if (CompleteSystemState != null) CompleteSystemState.Invoke(status);
            }
            catch
            {

            }
        }

        internal void NotifyProgressSystemState(int progress)
        {
            try
            {
                if (ProgressSystemState != null) ProgressSystemState.Invoke(progress);
            }
            catch
            {

            }
        }

        internal void NotifyProgressAvailable(WinImageProgress progress)
        {
            try
            {
                if (ProgressAvailable != null) ProgressAvailable.Invoke(progress);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Handlers get the question kind and text. Because any exception is swallowed, the caller
        /// cannot tell whether a handler ran or failed.
        /// </summary>
        internal void NotifyQuestionAsked(QuestionAskedEnum questionType, string question)
        {
            try
            {
                if (QuestionAsked != null) QuestionAsked.Invoke(questionType, question);
            }
            catch
            {

            }
        }
    }
}
