/*
 * Contract for asking the user where to save a file: the dialog owner, the default and initial
 * folders, whether prompting is allowed, and any full path the user gave explicitly. Both prompt
 * overloads return success as a bool; only one hands back the path.
 */
using System.Windows.Forms;
using WelmeVio.Traverser;

namespace WelmeVio.Restore
{
    public interface ISaveFileAsPrompter
    {
        IWin32Window DialogOwner { get; set; }
        Path DefaultDir { get; }
        bool AllowPromptingUser { get; }
        Path InitialDirForUI { get; set; }
        bool UserExplicitlySpecifiedFullPath { get; }
        Path UserSpecifiedFullPath { get; }
        bool PromptUserForFullPath(string defaultFileName, out Path fullPath, string promptTitle = null);
        bool PromptUserForFullPath(string defaultFileName, string promptTitle = null);
    }
}
