namespace AsyncClient.DataTypes
{
    /// <summary>
    /// What a receiver of browsed nodes and items answers: go on or stop.
    /// </summary>
    public enum QueryState
    {
        Continue,
        Stop
    }
}
