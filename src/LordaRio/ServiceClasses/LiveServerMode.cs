namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Which live servers the product attaches to: Exchange, SQL Server or both.
    /// </summary>
    public enum LiveServerMode
    {
        All,
        Exchange,
        Sql
    }
}
