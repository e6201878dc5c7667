using System;

using WelmeVio.FileCatalogue;
using WelmeVio.Windows.Forms.Components;

using WelmeVio.Custom;

namespace WelmeVio.Restore.Passwords
{
    /// <summary>
    /// Prompts for a backup catalogue password
    /// </summary>
    public class CataloguePasswordPrompter : IPasswordPrompter<CatalogueID>,
                                             IPasswordPrompterWithDialogOwner
    {
        /// <summary>
        /// Creates a <see cref="CataloguePasswordPrompter"/> instance
        /// </summary>
        public CataloguePasswordPrompter()
        {
        }

        /// <summary>
        /// Creates a <see cref="CataloguePasswordPrompter"/> instance with the specified dialog owner
        /// </summary>
        /// <param name="dialogOwner">The owner of the password dialog</param>
        public CataloguePasswordPrompter( System.Windows.Forms.IWin32Window dialogOwner )
        {
            DialogOwner = dialogOwner;
        }

        /// <summary>
        /// Returns or sets the dialog owner
        /// </summary>
        public System.Windows.Forms.IWin32Window DialogOwner { get; set; }

        /// <summary>
        /// Prompts for the catalogue password.
        /// </summary>
        /// <param name="key">The catalogue the password is for</param>
        /// <returns><c>true</c> if a password was entered; otherwise <c>false</c></returns>
        public bool PromptForPassword( CatalogueID key )
        {
            // The dialog is prefilled with the last accepted password, which starts as an empty
            // string.
            using (
                GetPasswordControl dialog = new GetPasswordControl( currentPassword,
                                                                    PasswordType.Catalogue,
                                                                    BannerFormType.OkCancel ) )
            {
                System.Windows.Forms.DialogResult result = dialog.ShowDialog( DialogOwner );

                // On cancel, the previously accepted password is kept and false is returned.
                if ( System.Windows.Forms.DialogResult.OK != result )
                {
                    return false;
                }

                // One password is held for every catalogue; the key argument is not used to
                // separate them.
                currentPassword = dialog.Password;
                return true;
            }
        }

        /// <summary>
        /// Returns the current catalogue password
        /// </summary>
        /// <param name="key">The catalogue the password is for</param>
        /// <returns>The current password</returns>
        public string CurrentPassword( CatalogueID key )
        {
            // The key is ignored; the same last-entered password is returned for any catalogue.
            return currentPassword;
        }

        string currentPassword = String.Empty;
    }
}
