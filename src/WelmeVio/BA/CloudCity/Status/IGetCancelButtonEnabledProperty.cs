namespace WelmeVio.Activities
{
    /// <summary>
    /// An activity detail that says whether its Cancel button may be offered.
    /// </summary>
    public interface IGetCancelButtonEnabledProperty
    {
        bool CancelButtonEnabled { get; }
    }
}
