namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// What the controller is busy with.
    /// </summary>
    public enum State
    {
        ST_NONE,
        ST_OPENING,
        ST_SAVING
    }
}
