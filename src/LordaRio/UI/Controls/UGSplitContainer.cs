namespace LordaRio.UI.Controls
{
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// A split container that belongs to its form's components, so it is disposed with them.
    /// </summary>
    public class UGSplitContainer : SplitContainer
    {
        public UGSplitContainer(IContainer components)
        {
            components.Add(this);
        }
    }
}
