/*
 * Kinds of directory picker node, from File (0) to Dummy (10), plus an internal size-update event
 * delegate.
 */
namespace WelmeVio.BA.IO.DirectoryPicker
{
    public enum NodeType
    {
        File,
        Directory,
        Ancestor,
        Root,
        SystemState,
        VssComponent,
        ExchangeServer,
        AllCritical,
        NodeGroup,
        ASR,
        Dummy
    }

    internal delegate void SizeUpdateEventHandler(object sender, SizeUpdateEventArgs args);
}
