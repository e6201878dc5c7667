using System.Windows.Forms;

namespace WelmeVio.RalledexDestination
{
    /// <summary>
    /// A text box for a password: what is typed shows masked, and the owner reads the password
    /// typed through GetInternalText.
    /// </summary>
    public class PasswordTextBox : TextBox
    {
        public PasswordTextBox()
        {
            UseSystemPasswordChar = true;
        }

        public string GetInternalText(string passKey)
        {
            return Text;
        }
    }
}
