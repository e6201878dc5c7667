using System;
using System.Drawing;
using System.IO;

namespace WelmeVio.Custom
{
    /// <summary>
    /// The brands' Restore Console welcome images, read from the imgs folder beside the program
    /// (RestoreConsoleWelcomeEn.png, ...FR.png, ...DE.png). A missing or unreadable file gives
    /// null, which the builds turn into no image.
    /// </summary>
    internal static class Resources
    {
        internal static Image RestoreConsoleWelcomeEn
        {
            get { return Load("RestoreConsoleWelcomeEn.png"); }
        }

        internal static Image RestoreConsoleWelcomeFR
        {
            get { return Load("RestoreConsoleWelcomeFR.png"); }
        }

        internal static Image RestoreConsoleWelcomeDE
        {
            get { return Load("RestoreConsoleWelcomeDE.png"); }
        }

        private static Image Load(string fileName)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "imgs", fileName);
            if (!File.Exists(file))
                return null;
            try
            {
                return Image.FromFile(file);
            }
            catch
            {
                return null;
            }
        }
    }
}
