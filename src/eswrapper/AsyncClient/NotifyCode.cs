namespace AsyncClient.DataTypes.Enums
{
    /// <summary>
    /// The database reader's reports: the database opened, it could not be opened (Err2000), the
    /// reader ran out of memory (Err2003), the connection to it broke (Err2005).
    /// </summary>
    public enum NotifyCode
    {
        EseSuccess,
        Err2000,
        Err2003,
        Err2005
    }
}
