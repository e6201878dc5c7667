namespace WelmeVio.Traverser
{
    /// <summary>
    /// Stops the walk at reparse points below a selected root: they are left out as
    /// IgnoreReparsePointsFilter leaves them out. A root that is itself a reparse point was
    /// selected as such, so it is walked.
    /// </summary>
    public class StopAtReparsePointFilter : IgnoreReparsePointsFilter
    {
        public static Filter Create(FileInfo rootInfo)
        {
            return rootInfo.IsReparsePoint ? Filter.True : new StopAtReparsePointFilter();
        }
    }
}
