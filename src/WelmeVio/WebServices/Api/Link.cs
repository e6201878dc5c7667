namespace WelmeVio.WebServices.Api
{
    using System.ComponentModel;

    // Only used for documentation
    // ReSharper disable UnusedAutoPropertyAccessor.Global

    /// <summary>
    /// Resource link used for the BA.NET API
    /// </summary>
    public class Link
    {
        /// <summary>
        /// Used in API documentation; the attribute text is what clients see.
        /// </summary>
        [Description("URI of the linked resource")]
        public string Uri { get; set; }

        [Description("List of supported HTTP methods (e.g. GET, POST, PUT, DELETE)")]
        public string[] Methods { get; set; }

        [Description("Name of the DTO type associated with this link")]
        public string Type { get; set; }
        
        // ReSharper restore UnusedAutoPropertyAccessor.Global
    }
}
