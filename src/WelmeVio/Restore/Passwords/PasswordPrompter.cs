/*
 * Shows one reusable password dialog modally and remembers the last password the user accepted.
 * PromptForPassword marshals onto the dialog's thread when needed, shows the dialog, and records
 * the typed text only when the result is OK, Retry or Yes. CurrentPassword then returns that text
 * for any key, since the key is ignored throughout.
 */
using System;
using System.Windows.Forms;
using WelmeVio.FileCatalogue;
using WelmeVio.Software;
using WelmeVio.Win32;

namespace WelmeVio.Restore.Passwords {
    public class PasswordPrompter<T> : IPasswordPrompter<T>, IPasswordPrompterWithDialogOwner {
        /// <summary>
        /// Created once in the constructor and reused for every prompt.
        /// </summary>
        protected GetPasswordControl _passwordControl;

        /// <summary>
        /// Kept as a field so Invoke can re-enter the same method on the dialog's own thread.
        /// </summary>
        protected Func<bool> passwordPrompterDelegate;

        /// <summary>
        /// Stays at its last accepted value when a prompt is cancelled, so CurrentPassword can
        /// still return an older password.
        /// </summary>
        protected string _currentPassword = string.Empty;

        public PasswordPrompter() {
            this._passwordControl = new GetPasswordControl(PasswordType.Generic);
            this._passwordControl.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OK | WelmeVio.Windows.Forms.Components.BannerFormType.Cancel;
            this._passwordControl.FormClosed += new FormClosedEventHandler(this.PasswordControlFormClosed);
            this.passwordPrompterDelegate = this.InternalPromptForPassword;
            this.ThreadSafeInitializePasswordControlForm();
        }

        public PasswordPrompter(IWin32Window dialogOwner) : this() {
            this.DialogOwner = dialogOwner;
        }

        protected bool InternalPromptForPassword() {
            if (this._passwordControl == null)
                return false;

            // Invoke runs the delegate on the thread that owns the handle and hands back the boxed
            // bool.
            if (this._passwordControl.InvokeRequired) {
                return (bool)this._passwordControl.Invoke(this.passwordPrompterDelegate);
            }

            DialogResult dialogResult = DialogResult.None;
            try {
                dialogResult = this._passwordControl.ShowDialog(this.DialogOwner);
            } catch (Exception ex) {
                WelmeVio.Logging.EventLog.LogUnhandledException("PasswordPrompter", string.Empty, ex);
                throw;
            } finally {
                this._passwordControl.Owner = null;
                this.ThreadSafeInitializePasswordControlForm();
            }


            // Cancel, Abort and any other result return false and leave the stored password
            // unchanged.
            switch (dialogResult) {
                case DialogResult.OK:
                case DialogResult.Retry:
                case DialogResult.Yes:
                    this._currentPassword = this._passwordControl.Password;
                    return true;
            }
            return false;
        }

        protected void ThreadSafeInitializePasswordControlForm() {
            if (!this._passwordControl.IsHandleCreated) {
                if (this._passwordControl.Handle == IntPtr.Zero) {
                    System.Diagnostics.Trace.Refresh();
                }
            }
        }

        /// <summary>
        /// Closing a modal dialog does not dispose it, so the handle check runs again to ready the
        /// same form for the next prompt.
        /// </summary>
        protected void PasswordControlFormClosed(object sender, FormClosedEventArgs e)
            => ThreadSafeInitializePasswordControlForm();


        #region IPasswordPrompter<T> Members

        /// <summary>
        /// The key is ignored, so every key gets the same last accepted password.
        /// </summary>
        public string CurrentPassword(T key) => _currentPassword;
        
        public bool PromptForPassword(T key) => InternalPromptForPassword();

        public void SetPopupTitle(string title) {
            if (this._passwordControl != null)
                this._passwordControl.Text = title;
        }

        public void SetPopupPrompt(string prompt) {
            if (this._passwordControl != null)
                this._passwordControl.SetPrompt(prompt);
        }
        #endregion

        /// <summary>
        /// Gets or sets the dialog owner.
        /// </summary>
        /// <value>The dialog owner.</value>
        public IWin32Window DialogOwner { get; set; }
    }
}
