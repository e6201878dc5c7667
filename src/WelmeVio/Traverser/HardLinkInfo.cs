/*
 * Carries a link count together with the identifier of the file those links share.
 */
namespace WelmeVio.Traverser
{
    public class HardLinkInfo
    {
        public HardLinkInfo(uint numberOfLinks, HardLinkIdentifier hardLinkIdentifier)
        {
            this.numberOfLinks = numberOfLinks;
            this.hardLinkIdentifier = hardLinkIdentifier;
        }

        private readonly uint numberOfLinks;
        private readonly HardLinkIdentifier hardLinkIdentifier;

        public uint NumberOfLinks => numberOfLinks;
        public HardLinkIdentifier HardLinkIdentifier => hardLinkIdentifier;

        /// <summary>
        /// Default describes a single link with the Empty identifier, as one instance that all
        /// users share.
        /// </summary>
        public static readonly HardLinkInfo Default = new HardLinkInfo(1,HardLinkIdentifier.Empty);
    }
}
