using System;

namespace WelmeVio.Windows.Forms
{
    /// <summary>
    /// Options of the folder browser.
    /// </summary>
    [Flags]
    public enum FolderBrowserFlags
    {
        None = 0,
        NoNewFolder = 1,
        ShowTextBox = 2,
        ValidateDirectoryAsYouTypePath = 4
    }
}
