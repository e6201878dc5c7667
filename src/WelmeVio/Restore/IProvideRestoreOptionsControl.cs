/*
 * Supplies the Windows Forms control that presents restore options.
 */
using System.Windows.Forms;

namespace WelmeVio.Restore
{
    public interface IProvideRestoreOptionsControl
    {
        Control GetRestoreOptionsControl();
    }
}
