using WelmeVio.Ralledex.Api;
using System.ComponentModel;

namespace WelmeVio.Ralledex
{
    /// <summary>
    /// Virtual disk image options. Each Description gives the key sent to the service, and each
    /// RalledexCommand names the command that uses it.
    /// </summary>
    public class VdAttributes : AttributesContainer, IVdAttributes
    {
        public string Name { get; set; }

        /// <summary>
        /// Null leaves the option unset, while the bools below always carry a value.
        /// </summary>
        [Description("vdisksize")]
        [RalledexCommand("--createvdimg")]
        public ulong? VDiskSize { get; set; }

        [Description("removable")]
        [RalledexCommand("--createvdimg")]
        public VdRemovable? Removable { get; set; }

        [Description("sectorsize")]
        [RalledexCommand("--createvdimg")]
        public VdSectorSize? SectorSize { get; set; }


        [Description("readonly")]
        [RalledexCommand("--connectvdimg")]
        public bool ReadOnly { get; set; }



        [Description("forced")]
        [RalledexCommand("--disconnectvdimg")]
        public bool ForceDisconnect { get; set; }


        public VdAttributes() : base()
        {

        }

        public VdAttributes(string name)
            : this()
        {
            this.Name = name;

        }



    }
}
