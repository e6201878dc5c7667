namespace WelmeVio.Logging
{
    /// <summary>
    /// A named log category (the *LC classes); its error numbers are fields of the implementing
    /// class.
    /// </summary>
    public interface ILogCategory
    {
        string Category { get; }
    }
}
