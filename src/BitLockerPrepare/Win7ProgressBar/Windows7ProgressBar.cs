using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BitLockerPrepare.Win7ProgressBar
{
    /// <summary>
    /// A progress bar that shows its state (normal, paused, error) in its colour, as Windows 7's
    /// progress bars do, and, while ShowInTaskbar is set, its value and state on the task bar
    /// button of the form that holds its ContainerControl. Where Windows' user32 or shell task bar
    /// is missing, it is a plain progress bar.
    /// </summary>
    public class Windows7ProgressBar : ProgressBar
    {
        /// <summary>The progress bar states of Windows (PBST_NORMAL, PBST_ERROR, PBST_PAUSED).</summary>
        public enum ProgressBarState
        {
            Normal = 1,
            Error = 2,
            Pause = 3
        }

        private const int PBM_SETSTATE = 0x0410;

        private ProgressBarState state = ProgressBarState.Normal;
        private bool showInTaskbar;

        /// <summary>The control whose form's task bar button shows the progress.</summary>
        public ContainerControl ContainerControl { get; set; }

        public ProgressBarState State
        {
            get { return state; }
            set
            {
                state = value;
                SendState();
                ShowOnTaskbar();
            }
        }

        public bool ShowInTaskbar
        {
            get { return showInTaskbar; }
            set
            {
                showInTaskbar = value;
                ShowOnTaskbar();
            }
        }

        public new int Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
                ShowOnTaskbar();
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            SendState();
        }

        private void SendState()
        {
            if (!IsHandleCreated)
                return;
            try
            {
                SendMessage(Handle, PBM_SETSTATE, (IntPtr)(int)state, IntPtr.Zero);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
            }
        }

        private void ShowOnTaskbar()
        {
            Form form = ContainerControl as Form ?? (ContainerControl == null ? null : ContainerControl.ParentForm);
            if (form == null || !form.IsHandleCreated)
                return;
            try
            {
                ITaskbarList3 taskbar = (ITaskbarList3)new TaskbarList();
                taskbar.HrInit();
                if (!showInTaskbar)
                {
                    taskbar.SetProgressState(form.Handle, TaskbarProgressFlags.NoProgress);
                    return;
                }
                taskbar.SetProgressValue(form.Handle, (ulong)Math.Max(0, base.Value - Minimum), (ulong)Math.Max(1, Maximum - Minimum));
                taskbar.SetProgressState(form.Handle, state == ProgressBarState.Error ? TaskbarProgressFlags.Error
                    : state == ProgressBarState.Pause ? TaskbarProgressFlags.Paused : TaskbarProgressFlags.Normal);
            }
            catch (Exception e) when (e is COMException || e is NotSupportedException || e is InvalidCastException || e is DllNotFoundException)
            {
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private enum TaskbarProgressFlags
        {
            NoProgress = 0,
            Normal = 0x2,
            Error = 0x4,
            Paused = 0x8
        }

        [ComImport, Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ITaskbarList3
        {
            void HrInit();
            void AddTab(IntPtr hwnd);
            void DeleteTab(IntPtr hwnd);
            void ActivateTab(IntPtr hwnd);
            void SetActiveAlt(IntPtr hwnd);
            void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fullscreen);
            void SetProgressValue(IntPtr hwnd, ulong completed, ulong total);
            void SetProgressState(IntPtr hwnd, TaskbarProgressFlags flags);
        }

        [ComImport, Guid("56FDF344-FD6D-11d0-958A-006097C9A090"), ClassInterface(ClassInterfaceType.None)]
        private class TaskbarList
        {
        }
    }
}
