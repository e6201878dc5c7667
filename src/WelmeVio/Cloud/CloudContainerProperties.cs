namespace WelmeVio.Cloud
{
    /// <summary>
    /// A container's name with the bytes and the number of objects it holds; -1 where they could
    /// not be listed.
    /// </summary>
    public class CloudContainerProperties
    {
        public CloudContainerProperties(string name, long size, long count)
        {
            Name = name;
            Size = size;
            Count = count;
        }

        public string Name { get; }

        public long Size { get; }

        public long Count { get; }
    }
}
