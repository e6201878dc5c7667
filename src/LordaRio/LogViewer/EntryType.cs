/*
 * Debug through Error have underlying values 0 to 3, in declared order.
 */
namespace LordaRio.LogViewer {
    public enum EntryType {
        Debug, Info, Warning, Error
    }
}
