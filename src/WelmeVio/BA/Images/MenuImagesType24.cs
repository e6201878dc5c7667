/*
 * Eleven named constants, numbered zero to ten by position because none sets a value.
 */
using System.Windows.Forms;
using System.Resources;


namespace WelmeVio.BA.Images
{
    public enum MenuImagesType24
    {
        Events,
        Home,
        Jobs,
        Monitor,
        Reports,
        Settings,
        Suspend,
        Activate,
        NewJob,
        Restore,
        /// <summary>
        /// Adding a member above this one shifts the numbers of every member after it.
        /// </summary>
        Manual
    }
}
