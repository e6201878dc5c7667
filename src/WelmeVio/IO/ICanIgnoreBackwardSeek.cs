namespace WelmeVio.IO
{
    /// <summary>
    /// Provides a mechanism for callers to specify whether the 
    /// receiving client can safely ignore a call to seek backwards.
    /// </summary>
    public interface ICanIgnoreBackwardSeek
    {
        /// <summary>
        /// When true, the receiver may ignore a call to seek backwards.
        /// </summary>
        bool IgnoreBackwardSeek { get; set; }
    }
}
