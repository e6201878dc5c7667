namespace WelmeVio.WebServices.Api
{
    using ServiceStack.ServiceInterface.ServiceModel;

    /// <summary>
    /// Basic response type carrying only a response status.
    /// </summary>
    public class HasResponseStatus : IHasResponseStatus
    {
        /// <summary>
        /// For responses with no payload besides the status.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
    }
}
