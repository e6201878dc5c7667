namespace UiCommon.src
{
    /// <summary>
    /// Marks a program's main window as the one the automatic update owns its update form to and
    /// brings it in front of (the window handles SetUpdateFormOwner and BringToFrontUpdateForm).
    /// </summary>
    public interface IAutoUpdateMainForm
    {
    }
}
