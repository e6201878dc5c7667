namespace WelmeVio.HyperV
{
    /// <summary>
    /// The JobState values of a CIM_ConcreteJob as WMI reports them (a uint16); Unknown is 0,
    /// which WMI does not use.
    /// </summary>
    public enum WmiJobState : ushort
    {
        Unknown = 0,
        New = 2,
        Starting = 3,
        Running = 4,
        Suspended = 5,
        ShuttingDown = 6,
        Completed = 7,
        Terminated = 8,
        Killed = 9,
        Exception = 10,
        Service = 11,
        QueryPending = 12,
        CompletedWithWarnings = 32768
    }
}
