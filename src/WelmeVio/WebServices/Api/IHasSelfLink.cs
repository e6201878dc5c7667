namespace WelmeVio.WebServices.Api
{
    /// <summary>
    /// Implemented by objects that carry a link to themselves.
    /// </summary>
    public interface IHasSelfLink
    {
        /// <summary>
        /// Gets or sets the selfLink for the object.
        /// </summary>
        Link Link { get; set; }
    }
}
