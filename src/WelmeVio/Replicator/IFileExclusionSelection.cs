/*
 * Describes one exclusion rule: a mask, its base folder, recursion and targets.
 */
namespace WelmeVio.Replicator
{
    public interface IFileExclusionSelection
    {
        string Mask { get; }
        string BaseFolder { get; }
        bool ApplyToSubfolders { get; }
        Applicability ApplicableTo { get; } 
    }
}
