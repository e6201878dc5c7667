/*
 * Returns a WinForms main Form built from params string arguments.
 */
using System.Windows.Forms;

namespace WelmeVio.HelperApplications
{
    public interface IHasMainForm
    {
        Form GetMainForm(params string[] args);
    }
}
