namespace LordaRio.UI.UserControls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using LordaRio.Resources;
    using LordaRio.ServiceClasses;
    using LordaRio.UI.Common;

    /// <summary>
    /// A panel of the main window that takes the controller's commands: the form registers it
    /// with the controller and sends SetPublisher, which gives it the controller to notify back.
    /// </summary>
    public class UGContainer : UserControl, IContainer
    {
        protected UGController mPublisher;

        private string _containerName;

        /// <summary>
        /// The name a command's target names this panel by; its control name unless set.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ContainerName
        {
            get { return _containerName ?? Name; }
            set { _containerName = value; }
        }

        /// <summary>
        /// The workspace this panel belongs to.
        /// </summary>
        [DefaultValue(ControlOwned.Main)]
        public ControlOwned ControlOwned { get; set; }

        /// <summary>
        /// Gives the panel and its children the product's font size and text colour.
        /// </summary>
        protected void ControlFiller()
        {
            if (CommonUtils.IsDesignMode)
            {
                return;
            }

            Font = new Font(Font.FontFamily, Common.FontSize);
            ForeColor = Colors.FontColor;
        }

        /// <summary>
        /// SetPublisher takes the controller; a panel with its own commands handles them before
        /// calling this.
        /// </summary>
        public virtual void Notification(UGCommand command, object obj, string toElement = "")
        {
            if (command == UGCommand.SetPublisher)
            {
                mPublisher = (UGController)obj;
            }
        }

        /// <summary>
        /// The answer to a controller's request; null when this panel holds none.
        /// </summary>
        public virtual object Query(UGCommand command, object obj, string toElement = "")
        {
            return null;
        }

        object IContainer.Request(UGCommand command, object obj, string toElement)
        {
            return Query(command, obj, toElement);
        }
    }
}
