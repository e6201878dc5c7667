/*
 * Progress state of a bare-metal volumes info object: none, in progress or completed.
 */
namespace WelmeVio.BA.IO.RecoveryType
{
    public enum BareMetalVolumesInfoObjectState
    {
        None,
        InProgress,
        Completed,
    }
}
