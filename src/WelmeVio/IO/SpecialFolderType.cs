namespace WelmeVio.IO
{
    /// <summary>
    /// Where a folder browser starts. The shell folders carry their shell (CSIDL) numbers, so a
    /// value can be handed to the shell's NameSpace as it is; None, Generic, HardDisk, Network and
    /// Path are the browser's own starting points (no root: the whole machine).
    /// </summary>
    public enum SpecialFolderType
    {
        Desktop = 0x00,
        MyDocuments = 0x05,
        MyComputer = 0x11,
        NetworkNeighborhood = 0x12,
        NetConnections = 0x31,
        None = 0x1000,
        Generic,
        HardDisk,
        Network,
        Path
    }
}
