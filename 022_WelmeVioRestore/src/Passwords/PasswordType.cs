namespace WelmeVio.Restore.Passwords
{
    /// <summary>
    /// Kinds of password a restore may ask for.
    /// </summary>
    public enum PasswordType
    {
        None,
        Generic,
        Zip,
        BitLocker,
        Truecrypt,
        Rsync,
        Catalogue
    }
}
