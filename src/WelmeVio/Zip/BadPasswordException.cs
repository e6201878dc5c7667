namespace WelmeVio.Zip
{
    /// <summary>
    /// The password given does not open an encrypted entry (its verification value differs).
    /// </summary>
    public class BadPasswordException : ZipException
    {
        public BadPasswordException(string message)
            : base(message)
        {
        }
    }
}
