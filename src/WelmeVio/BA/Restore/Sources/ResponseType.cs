namespace WelmeVio.BA.Restore.Sources
{
    public enum ResponseType
    {
        /// <summary>
        /// None is the first member, so it is the default value of this enum.
        /// </summary>
        None,
        Abort,
        Skip,
        Retry,
        IgnoreError,
        /// <summary>Goes on as asked (a missing location is taken as moved; a given password is used).</summary>
        Yes
    }
}
