namespace AsyncClient.Exceptions
{
    /// <summary>
    /// Exception describing errors in Dspch.
    /// </summary> 
    class DspchException : System.Exception
    {
        /// <summary>
        /// Sole constructor: Message is msg, and no inner exception is attached.
        /// </summary>
        public DspchException(string msg)
            : base(msg)
        {
        }
    }
}
