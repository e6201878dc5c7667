namespace PrineRexRestore.Confirmation
{
    /// <summary>
    /// Asked when the restore point (system snapshot) before a restore failed; the handler sets
    /// the response (retry, skip, abort) on the args.
    /// </summary>
    public delegate void FailureEventHandler(FailureEventArgs args);
}
