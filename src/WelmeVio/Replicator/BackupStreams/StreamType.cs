/*
 * Enumerates kinds of backup stream content, with Unknown as zero so a default value means no
 * known type.
 */
namespace WelmeVio.Replicator.BackupStreams
{
    public enum StreamType
    {
        Unknown = 0,
        Data = 1,
        ExtendedAttributeData = 2,
        SecurityData = 3,
        AlternativeData = 4,
        HardLinkInformation = 5,
        PropertyData = 6,
        ObjectIdentifier = 7,
        ReparseData = 8,
        SparseBlock = 9
    }
}
