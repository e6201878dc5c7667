namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// A file to open again: its path, whether the database logs are replayed and the password
    /// it needs (empty when none).
    /// </summary>
    public class ReloadFileArgs
    {
        public string FileName;
        public bool WithLogs;
        public string Password;

        public ReloadFileArgs(string fileName, bool withLogs, string password)
        {
            FileName = fileName;
            WithLogs = withLogs;
            Password = password;
        }
    }
}
