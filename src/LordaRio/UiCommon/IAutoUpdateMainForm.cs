namespace UiCommon.src
{
    /// <summary>
    /// A program's main window as the automatic update sees it: its update form is owned by the
    /// window and brought in front of it.
    /// </summary>
    public interface IAutoUpdateMainForm
    {
        void SetUpdateFormOwner();

        void BringToFrontUpdateForm();
    }
}
