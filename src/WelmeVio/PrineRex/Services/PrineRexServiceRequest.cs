namespace WelmeVio.PrineRex.Services
{
    using System;

    using WelmeVio.Runtime;
    using WelmeVio.Runtime.Remoting;
    using WelmeVio.Settings;

    /// <summary>
    /// Represents a request for the PrineRex service to do something.
    /// </summary>
    [Serializable]
    public class PrineRexServiceRequest : MarshalByRefObject
    {
        /// <summary>
        /// The type of the request
        /// </summary>
        private PrineRexServiceRequestType requestType;

        /// <summary>
        /// The <see cref="PrineRexService"/> that handles this request.
        /// </summary>
        private PrineRexService service;

        /// <summary>
        /// Gets the type of the request
        /// </summary>
        public PrineRexServiceRequestType RequestType
        {
            get
            {
                return this.requestType;
            }
        }

        /// <summary>
        /// Initializes the <see cref="PrineRexServiceRequest"/> class.
        /// </summary>
        static PrineRexServiceRequest()
        {
            // Runs once, before the type is first used, so static settings are loaded before any
            // request is built.
            StaticSettings.Load(typeof(PrineRexServiceRequest));
        }

        /// <summary>
        /// Initializes a new <see cref="PrineRexServiceRequest"/>.
        /// </summary>
        /// <param name='requestType'>
        /// The type of the request.
        /// </param>
        public PrineRexServiceRequest(PrineRexServiceRequestType requestType)
        {
            // The request type is set only here and is read-only afterwards.
            this.requestType = requestType;
        }

        /// <summary>
        /// Performs this request's initialization tasks.
        /// </summary>
        private void Init()
        {
            // The service reference is kept so the request is handled by this instance.
            this.service = PrineRexService.GetInstance();
            // With no service instance, the request cannot be handled, so a RemoteRequestException
            // is thrown rather than leaving the field null.
            if (this.service == null)
            {
                throw new RemoteRequestException();
            }
        }
    }
}
