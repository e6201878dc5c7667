namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// The saved splitter positions of the main window: the browse/destination splitter and the
    /// notification panel's.
    /// </summary>
    public class SplitterInfo
    {
        public int DbSplitterDistance;
        public int MessagesSplitterDistance;
    }
}
