/*
 * uint creation-disposition codes one through five for opening files.
 */
namespace WelmeVio.IO
{
    public enum ECreationDisposition : uint
    {
        New = 1,
        CreateAlways = 2,
        OpenExisting = 3,
        OpenAlways = 4,
        TruncateExisting = 5,
    }
}
