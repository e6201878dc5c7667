namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// The kinds of live server items are injected into.
    /// </summary>
    public enum InjectionTypes
    {
        Exchange,
        Sql
    }
}
