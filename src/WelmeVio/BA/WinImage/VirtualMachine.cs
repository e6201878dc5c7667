using WelmeVio.Traverser;
using System;

namespace WelmeVio.BA.WinImage
{
    /// <summary>
    /// Class that represents a virtual machine
    /// </summary>
    [Serializable]
    public class VirtualMachine
    {
        #region Properties and other Members

        /// <summary>
        /// Name of the VM as returned by WMI
        /// </summary>
        public readonly string Name;

        readonly public string Caption;

        readonly public string Identifier;

        readonly public ulong Size;
        #endregion

        #region Constructor

        /// <summary>
        /// Creates a virtual machine description
        /// </summary>
        /// <param name="name"></param>
        /// <param name="caption"></param>
        /// <param name="identifier"></param>
        /// <param name="size"></param>
        public VirtualMachine(string name, string caption, string identifier, ulong size)
        {
            this.Name = name;
            this.Caption = caption;
            this.Identifier = identifier;
            this.Size = size;
        }

        #endregion
    }
}
