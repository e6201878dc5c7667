/*
 * Lets a Windows Forms window be set as the owner of a prompter's dialogs.
 */
using System.Windows.Forms;

namespace WelmeVio.FileCatalogue {
    public interface IPasswordPrompterWithDialogOwner {
        IWin32Window DialogOwner { get; set; }
    }
}
