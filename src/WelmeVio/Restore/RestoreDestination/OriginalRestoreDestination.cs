namespace WelmeVio.Restore.RestoreDestination
{
    /// <summary>
    /// Restore destination for the original location
    /// </summary>
    public class OriginalRestoreDestination : IRestoreDestination
    {
        #region IRestoreDestination Members

        public bool ActuallyRestoring
        {
            // Unlike the path and server destinations, this one reports true.
            get
            {
                return true;
            }
        }
            
        #endregion
    }
}
