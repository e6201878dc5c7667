using WelmeVio.Restore.Passwords;

namespace VMInstantBootUI
{
    /// <summary>
    /// Asks for the password of an encrypted backup, with the instant boot prompt; the backup
    /// isn't named, so the one password is the answer for it.
    /// </summary>
    public class IBPasswordPrompter : PasswordPrompter<string>
    {
        public IBPasswordPrompter()
        {
            SetPopupPrompt(MainForm.lsPasswordPrompt);
        }

        public bool PromptForPassword() => PromptForPassword(null);

        public string CurrentPassword() => CurrentPassword(null);
    }
}
