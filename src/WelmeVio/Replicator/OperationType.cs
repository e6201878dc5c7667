namespace WelmeVio.Replicator
{
    /// <summary>
    /// The kind of run: Copy (the default) replaces a destination folder that stands where the
    /// source has a link, or the reverse; Synchronize leaves it in place.
    /// </summary>
    public enum OperationType
    {
        Copy,
        Synchronize
    }
}
