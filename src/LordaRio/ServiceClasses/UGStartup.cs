namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// The credentials the standard injection into the original mailbox uses, as the connect form
    /// last took them.
    /// </summary>
    public static class UGStartup
    {
        public static string InjectionUser;
        public static string InjectionPassword;
    }
}
