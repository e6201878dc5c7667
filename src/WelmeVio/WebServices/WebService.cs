namespace WelmeVio.WebServices
{
    using System.Collections.Generic;
    using System.IO;

    using WelmeVio.Functional;
    using WelmeVio.Globalization;

    /// <summary>
    /// A channel that reads and writes whole messages.
    /// </summary>
    public interface IChannel
    {
        /// <summary>
        /// Reads the next message.
        /// </summary>
        /// <param name="memStream">The message read.</param>
        /// <returns>true if a message was read</returns>
        bool Read(out MemoryStream memStream);

        /// <summary>
        /// Writes a message.
        /// </summary>
        /// <param name="memStream">The message to write.</param>
        void Write(MemoryStream memStream);

        /// <summary>
        /// Closes the channel.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// Lets an implementation alter response headers before they are written.
    /// </summary>
    public interface IHeaderResponsePreprocessor
    {
        void PreprocessHeaderResponse(IDictionary<string, string> headers);
    }

    public interface IProcessTunnelHeader
    {
        /// <summary>
        /// Empty when the header line does not select a tunnel connector.
        /// </summary>
        Maybe<TunnelConnector> ProcessHeaderLine(string headerLine);
    }

    /// <summary>
    /// Common localized strings for the web services.
    /// </summary>
    [LocalizedSetting]
    public enum CommonLangEnum : ulong
    {
        /// <summary>
        /// The enum item for an unknown error.
        /// </summary>
        [Description("Error")]
        Error = 0,
    }
}
