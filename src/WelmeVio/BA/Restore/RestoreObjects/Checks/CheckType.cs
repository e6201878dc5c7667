namespace WelmeVio.BA.Restore.RestoreObjects.Checks
{
    /// <summary>
    /// What a pre-restore check looks at, or what a failed check asks the user for.
    /// </summary>
    public enum CheckType
    {
        None,
        Source,
        MediumCheck,
        Destination,
        Both,
        AlternateLocation,
        BackupLocationConnection,
        PasswordRequired,
        BitLocker,
        BitLockerPasswordRequired
    }
}
