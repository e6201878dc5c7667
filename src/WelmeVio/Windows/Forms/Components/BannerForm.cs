/*
 * Builds a dialog frame with a white banner header (title, description, branding image and link),
 * a content area, and a bottom row of up to four buttons chosen by a flag combination.
 * SetBannerBranding loads shared static branding from resources, and each constructor copies it
 * into its own form. Every button click raises OnButtonClicked with ref args and stores the
 * handler's OkToClose answer in okToClose. FormClosing turns that answer into a cancel and then
 * resets it. OK can also run a validation sweep over IValidatable children before it sets
 * DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Web;
using WelmeVio.Windows.Forms.BorderedPanels;
using WelmeVio.Windows.Forms.Validation;

namespace WelmeVio.Windows.Forms.Components.BannerForm
{
    /// <summary>
    /// Implementing IValidatable through the three-argument ValidateMe lets the same sweep in
    /// another container validate this form as one unit.
    /// </summary>
    public class BannerForm : Form, IValidatable
    {
        private const string DEFAULT_IMAGE_RESOURCE = "bannerImage";
        private const string DEFAULT_URL_RESOURCE = "bannerUrl";

        /// <summary>
        /// ButtonSelection puts this on the OK button whenever the No flag is present.
        /// </summary>
        [LocalizedSetting]
        public static string YesText = "&Yes";

        [TargetedLocalizedSetting("prineRexWebPageLinkLabel", "Text")]
        protected static string lsPrineRexWebPageLinkLabelText1 = "vendor.example";

        [TargetedLocalizedSetting("customButton", "Text")]
        protected static string lsCustomButtonText1 = "&Ignore";

        /// <summary>
        /// ButtonSelection also reads this directly as the OK label when the No flag is absent.
        /// </summary>
        [TargetedLocalizedSetting("okButton", "Text")]
        protected static string lsOkButtonText1 = "OK";

        [TargetedLocalizedSetting("noButton", "Text")]
        protected static string lsNoButtonText1 = "&No";

        [TargetedLocalizedSetting("cancelButton", "Text")]
        protected static string lsCancelButtonText1 = "Cancel";

        [IgnoreTargetedLocalizedSetting("Text")]
        protected static string lsText1 = " ";

        /// <summary>
        /// All forms share this image, and only SetBannerBranding assigns it. Each constructor
        /// clones it, so disposing one form's picture leaves the shared copy intact.
        /// </summary>
        [NonSetting()]
        private static Image bannerImage;

        [StaticSetting()]
        private static string bannerUrl = "www.vendor.example";

        // default form settings
        private string cancelButtonText = "Cancel";
        private bool customButtonEnabled = true;
        /// <summary>
        /// The click handlers write this flag and FormClosing reads it. It is true between closes,
        /// so a close with no button click proceeds.
        /// </summary>
        private bool okToClose = true;
        private bool titlePanelVisible = true;
        private bool oKButtonEnabled = true;
        private bool noButtonEnabled = true;
        private bool cancelButtonEnabled = true;
        /// <summary>
        /// ButtonSelection reads this to decide whether to touch individual buttons at all.
        /// </summary>
        private bool buttonsVisible = true;
        private string description = "";
        private string title = "";
        private string customButtonText = "&Ignore";
        private bool buttonsEnabled = true;
        private string noButtonText = "&No";
        private string okButtonText = "OK";
        private BorderedPanels.BorderedPanel smallTitlePanel;
        private Panel panel2;
        private PictureBox pictureBox2;
        private Label smallTitleTitleLabel;
        private FlowLayoutPanel flowLayoutPanel1;
        private Panel titlePanel;
        protected Panel pnlContent;
        private PictureBox pictureBox1;
        private Label descriptionLabel;
        private Label titleLabel;
        private LinkLabel prineRexWebPageLinkLabel;
        private Separator separator1;
        private Separator separator2;
        private Panel buttonPanel;
        private CortexButton noButton;
        private CortexButton cancelButton;
        private Panel titleRightPanel;
        private CortexButton okButton;
        private BannerFormType buttonSelection = BannerFormType.None;
        private CortexButton customButton;
        private bool showSmallTitlePanel;
        private bool oKCancelButtonsSwitched;
        private bool validateOnClose;
        private bool showSmallTitleSeparator;
        /// <summary>
        /// These are the resource names the one-argument SetBannerBranding looks up.
        /// </summary>
        [StaticSetting()]
        private static string defaultImageResource = DEFAULT_IMAGE_RESOURCE;
        [StaticSetting()]
        private static string defaultUrlResource = DEFAULT_URL_RESOURCE;
        private IContainer components;
        /// <summary>
        /// The args go by ref so a subscriber can swap in a different instance for the caller to
        /// read.
        /// </summary>
        public delegate void ButtonClickedEventHandler(object sender, ref BannerFormEventArgs e);

        /// <summary>
        /// The static settings load before any instance is built, so the resource names and
        /// bannerUrl are in place for SetBannerBranding and the constructors.
        /// </summary>
        static BannerForm()
        {
            StaticSettings.Load(typeof(BannerForm));
        }

        /// <summary>
        /// InitializeComponent must run first so the controls exist before localization and
        /// branding write to them.
        /// </summary>
        public BannerForm()
        {
            this.InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(BannerForm));

            // Each form gets its own clone of the shared static image.
            if (BannerForm.bannerImage != null)
            {
                this.pictureBox1.Image = BannerForm.bannerImage.Clone() as Image;
            }

            if (BannerForm.bannerUrl != null)
            {
                this.prineRexWebPageLinkLabel.Text = string.Copy(BannerForm.bannerUrl);

                if (this.prineRexWebPageLinkLabel.Text.StartsWith("www."))
                {
                    this.prineRexWebPageLinkLabel.Text = this.prineRexWebPageLinkLabel.Text.Remove(0, 4);
                }
            }

            // This overrides the designer value so Tab moves only between fields and buttons,
            // never to the link.
            this.prineRexWebPageLinkLabel.TabStop = false;

            // This sets the form's starting DialogResult to Cancel.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The control must not be null, since its Width is read. ButtonSelection is set while
        /// buttonsVisible still holds its default of true, so the chosen buttons are applied.
        /// </summary>
        public BannerForm(Control control, BannerFormType buttonSelection, string title, string description)
            : this()
        {
            this.Title = title;
            this.Description = description;
            this.ButtonSelection = buttonSelection;

            // The form only widens and never shrinks. Width is the outer width: a 600-pixel
            // control makes the form 605 wide.
            if (control.Width > this.Width)
            {
                this.Width = control.Width + 5;
            }

            // Docking is applied in reverse z-order. Bringing the control to the front docks it
            // last, so Fill takes only the space left between the top and bottom panels.
            this.Controls.Add(control);
            control.BringToFront();
            control.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Turning it off clears only the edges, so a later true setting rewrites width and color
        /// anyway.
        /// </summary>
        [DefaultValue(false)]
        public bool ShowSmallTitleSeparator
        {
            get { return showSmallTitleSeparator; }
            set
            {
                // When on, a 1-pixel light gray line is drawn along the bottom edge only.
                if (value)
                {
                    this.smallTitlePanel.BorderWidth = 1;
                    this.smallTitlePanel.BorderColor = Color.LightGray;
                    this.smallTitlePanel.RectangleEdges = RectangleEdges.Bottom;
                }
                else
                    this.smallTitlePanel.RectangleEdges = RectangleEdges.None;

                this.showSmallTitleSeparator = value;
            }
        }


        /// <summary>
        /// Only okButton_Click reads this, so No, Cancel and Custom never validate.
        /// </summary>
        [DefaultValue(false)]
        public bool ValidateOnClose
        {
            get { return validateOnClose; }
            set { validateOnClose = value; }
        }

        /// <summary>
        /// This writes titlePanel.Visible without updating titlePanelVisible, so TitlePanelVisible
        /// can still report true while the large panel is hidden.
        /// </summary>
        [DefaultValue(false)]
        public bool ShowSmallTitlePanel
        {
            get { return showSmallTitlePanel; }
            // The large and small title panels are kept mutually exclusive.
            set
            {
                showSmallTitlePanel = value;
                titlePanel.Visible = !value;
                smallTitlePanel.Visible = value;
            }
        }

        /// <summary>
        /// Both labels get the value, so the title reads the same whichever title panel is shown.
        /// </summary>
        [DefaultValue("")]
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                titleLabel.Text = value;
                smallTitleTitleLabel.Text = value;
                title = value;
            }
        }

        /// <summary>
        /// Only the large title panel has a description label. The small panel shows just the
        /// title.
        /// </summary>
        [DefaultValue("")]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                descriptionLabel.Text = value;
                description = value;
            }
        }

        [DefaultValue(true)]
        public bool TitlePanelVisible
        {
            get
            {
                return titlePanelVisible;
            }
            set
            {
                titlePanel.Visible = value;
                titlePanelVisible = value;
            }
        }

        /// <summary>
        /// The Enabled properties below only mirror a field into one button. They are independent
        /// of ButtonsEnabled, which disables the whole panel.
        /// </summary>
        [DefaultValue(true)]
        public bool OKButtonEnabled
        {
            get
            {
                return oKButtonEnabled;
            }
            set
            {
                okButton.Enabled = value;
                oKButtonEnabled = value;
            }
        }

        [DefaultValue(true)]
        public bool NoButtonEnabled
        {
            get
            {
                return noButtonEnabled;
            }
            set
            {
                noButton.Enabled = value;
                noButtonEnabled = value;
            }
        }

        [DefaultValue(true)]
        public bool CancelButtonEnabled
        {
            get
            {
                return cancelButtonEnabled;
            }
            set
            {
                cancelButton.Enabled = value;
                cancelButtonEnabled = value;
            }
        }

        /// <summary>
        /// ButtonSelection never changes the Cancel text, so this setting survives later
        /// selections.
        /// </summary>
        [DefaultValue("Cancel")]
        public string CancelButtonText
        {
            get { return cancelButtonText; }
            set
            {
                cancelButton.Text = value;
                cancelButtonText = value;
            }
        }

        [DefaultValue(true)]
        public bool CustomButtonEnabled
        {
            get
            {
                return customButtonEnabled;
            }
            set
            {
                customButton.Enabled = value;
                customButtonEnabled = value;
            }
        }

        [DefaultValue("&Ignore")]
        public string CustomButtonText
        {
            get { return customButtonText; }
            set
            {
                customButton.Text = value;
                customButtonText = value;
            }
        }

        /// <summary>
        /// ButtonSelection overwrites okButton.Text without touching okButtonText. Set this after
        /// ButtonSelection to keep it, and expect the getter to differ from the shown text
        /// otherwise.
        /// </summary>
        [DefaultValue("OK")]
        public string OKButtonText
        {
            get { return okButtonText; }
            set
            {
                okButton.Text = value;
                okButtonText = value;
            }
        }

        [DefaultValue("&No")]
        public string NoButtonText
        {
            get { return noButtonText; }
            set
            {
                noButton.Text = value;
                noButtonText = value;
            }
        }


        [DefaultValue(false)]
        public bool OKCancelButtonsSwitched
        {
            get { return oKCancelButtonsSwitched; }
            set
            {
                oKCancelButtonsSwitched = value;
                // flowLayoutPanel1 lays out in Controls order, right to left. BringToFront moves
                // OK to index 0, the rightmost slot. SendToBack moves it to the last index, the
                // leftmost slot.
                if (oKCancelButtonsSwitched)
                    okButton.BringToFront();
                else
                    okButton.SendToBack();
            }
        }

        /// <summary>
        /// Values are combined as flags. For Ok|Cancel, OK and Cancel show, Esc maps to Cancel, and
        /// Enter to OK. For Ok|No, OK reads as Yes beside No, and Esc maps to nothing.
        /// </summary>
        [DefaultValue(BannerFormType.None)]
        public BannerFormType ButtonSelection
        {
            get
            {
                return buttonSelection;
            }

            set
            {
                buttonSelection = value;
                buttonPanel.Visible = buttonsVisible;
                separator2.Visible = buttonsVisible;

                // With buttons hidden, only the selection is stored, and no button visibility or
                // text is touched.
                if (!buttonsVisible)
                    return;

                // Suspending layout lets the four visibility changes reflow the flow panel once
                // instead of four times.
                this.SuspendLayout();
                okButton.Visible = ((value & BannerFormType.Ok) > 0);
                customButton.Visible = ((value & BannerFormType.Custom) > 0);
                noButton.Visible = ((value & BannerFormType.No) > 0);
                cancelButton.Visible = ((value & BannerFormType.Cancel) > 0);

                // Without the Cancel flag, Esc no longer triggers any button.
                if ((value & BannerFormType.Cancel) > 0)
                    CancelButton = cancelButton;
                else
                    CancelButton = null;

                // With the No flag, OK reads as Yes, so Ok|No shows a Yes/No pair.
                if ((value & BannerFormType.No) > 0)
                    okButton.Text = YesText;
                else
                {
                    okButton.Text = lsOkButtonText1;
                }
                // Enter is bound to okButton even when the Ok flag is absent and the button is
                // hidden.
                AcceptButton = okButton;
                this.ResumeLayout();
            }
        }

        [DefaultValue(true)]
        public bool ButtonsEnabled
        {
            get
            {
                return buttonsEnabled;
            }
            set
            {
                buttonPanel.Enabled = value;
                buttonsEnabled = value;
            }
        }

        /// <summary>
        /// Turning buttons back on does not reapply ButtonSelection. Per-button visibility stays as
        /// the last selection made while buttons were visible.
        /// </summary>
        [DefaultValue(true)]
        public bool ButtonsVisible
        {
            get
            {
                return buttonsVisible;
            }
            set
            {
                buttonPanel.Visible = value;
                separator2.Visible = value;
                buttonsVisible = value;
            }
        }

        public void GiveFocusToOKButton()
        {
            okButton.Focus();
        }

        /// <summary>
        /// Branding is copied into each form by its constructor. It only affects forms created
        /// after this call.
        /// </summary>
        public static void SetBannerBranding(Type resourceType)
        {
            BannerForm.SetBannerBranding(resourceType, BannerForm.defaultImageResource, BannerForm.defaultUrlResource);
        }

        /// <summary>
        /// The resource manager is built from the given type's assembly and base name. A lookup
        /// that throws is logged and leaves both previous values as they were.
        /// </summary>
        public static void SetBannerBranding(Type resourceType, string imageResource, string urlResource)
        {
            try
            {
                ResourceManager rm = new ResourceManager(resourceType);

                BannerForm.bannerImage = rm.GetObject(imageResource) as Image;
                BannerForm.bannerUrl = rm.GetObject(urlResource) as string;
            }
            catch (Exception e)
            {
                EventLog.LogUnhandledException("BannerForm", "B01", e);
            }

            // After a failed lookup the earlier values stay, and only nulls are replaced. This
            // ensures the constructor never sees a null image, and link clicks never see a null
            // URL.
            if (BannerForm.bannerImage == null)
                BannerForm.bannerImage = new Bitmap(10, 10);

            if (BannerForm.bannerUrl == null)
                BannerForm.bannerUrl = string.Empty;
        }

        /// <summary>
        /// This docks the control like the control constructor does, but the form is not widened.
        /// Suspend and resume give one layout pass for the add and the dock.
        /// </summary>
        public void Add(Control control)
        {
            SuspendLayout();
            Controls.Add(control);
            control.BringToFront();
            control.Dock = DockStyle.Fill;
            ResumeLayout();
        }

        public event ButtonClickedEventHandler OnButtonClicked;
        /// <summary>
        /// The args go by ref so a handler can replace them, and the caller reads OkToClose from
        /// the result.
        /// </summary>
        public virtual void OnOnButtonClicked(object sender, ref BannerFormEventArgs bannerFormEventArgs)
        {
            // The null check lets the form work with no subscribers, and then the args keep their
            // own default OkToClose.
            if (OnButtonClicked != null)
                OnButtonClicked(sender, ref bannerFormEventArgs);
        }

        /// <summary>
        /// Trace with ValidateOnClose on. If the handler leaves OkToClose true but ValidateMe
        /// returns false, okToClose becomes false and DialogResult is not set, so the form stays
        /// open.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            BannerFormEventArgs bannerFormEventArgs = new BannerFormEventArgs(BannerFormType.Ok);
            OnOnButtonClicked(sender, ref bannerFormEventArgs);
            // okToClose must be set before this handler returns, because FormClosing reads it
            // afterwards. The handler may replace the args through ref, so OkToClose is read from
            // whatever instance it left behind.
            okToClose = bannerFormEventArgs.OkToClose;

            // Validation runs only when no handler has vetoed, so a veto skips it. A failed
            // validation blocks the close like a veto.
            if (okToClose)
            {
                if (validateOnClose)
                {
                    if (!ValidateMe())
                    {
                        okToClose = false;
                    }
                }
            }

            if (okToClose)
            {
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Setting the form's DialogResult to No is what closes a modal form here, because
        /// noButton's own DialogResult is None.
        /// </summary>
        private void noButton_Click(object sender, EventArgs e)
        {
            BannerFormEventArgs bannerFormEventArgs = new BannerFormEventArgs(BannerFormType.No);
            OnOnButtonClicked(sender, ref bannerFormEventArgs);
            okToClose = bannerFormEventArgs.OkToClose;

            // This runs even when a handler vetoed. The close is then cancelled in FormClosing,
            // not here.
            DialogResult = DialogResult.No;
        }

        /// <summary>
        /// cancelButton also carries DialogResult.Cancel from the designer, and it is the form's
        /// CancelButton, so Esc goes through this handler too.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            BannerFormEventArgs bannerFormEventArgs = new BannerFormEventArgs(BannerFormType.Cancel);
            OnOnButtonClicked(sender, ref bannerFormEventArgs);
            okToClose = bannerFormEventArgs.OkToClose;

            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The form closes with DialogResult.Ignore, which lets callers tell this button apart from
        /// No and Cancel.
        /// </summary>
        private void customButton_Click(object sender, EventArgs e)
        {
            BannerFormEventArgs bannerFormEventArgs = new BannerFormEventArgs(BannerFormType.Custom);
            OnOnButtonClicked(sender, ref bannerFormEventArgs);
            // As with No and Cancel, the close proceeds unless okToClose came back false.
            okToClose = bannerFormEventArgs.OkToClose;

            DialogResult = DialogResult.Ignore;
        }

        private void prineRexWebPageLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            new WebAddress(BannerForm.bannerUrl).ShowInBrowser(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer components container is disposed here. Child controls are disposed
            // by the base Form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls are added to the form in reverse dock order, and docking runs from the
        /// last-added control back to the first. So titlePanel docks at the top, then separator1,
        /// then smallTitlePanel; buttonPanel docks at the bottom with separator2 above it; and
        /// pnlContent fills the rest. The smallTitlePanel starts hidden. pictureBox2 keeps its
        /// designer image, because branding reaches only pictureBox1.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BannerForm));
            this.titlePanel = new Panel();
            this.pnlContent = new Panel();
            this.titleRightPanel = new Panel();
            this.prineRexWebPageLinkLabel = new LinkLabel();
            this.pictureBox1 = new PictureBox();
            this.descriptionLabel = new Label();
            this.titleLabel = new Label();
            this.buttonPanel = new Panel();
            this.customButton = new CortexButton();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.cancelButton = new CortexButton();
            this.noButton = new CortexButton();
            this.okButton = new CortexButton();
            this.separator2 = new Separator();
            this.separator1 = new Separator();
            this.smallTitlePanel = new BorderedPanels.BorderedPanel();
            this.panel2 = new Panel();
            this.pictureBox2 = new PictureBox();
            this.smallTitleTitleLabel = new Label();
            this.titlePanel.SuspendLayout();
            this.titleRightPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.smallTitlePanel.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.BackColor = Color.White;
            this.titlePanel.Controls.Add(this.titleRightPanel);
            this.titlePanel.Controls.Add(this.descriptionLabel);
            this.titlePanel.Controls.Add(this.titleLabel);
            this.titlePanel.Dock = DockStyle.Top;
            this.titlePanel.Location = new Point(0, 0);
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new Size(491, 60);
            this.titlePanel.TabIndex = 2;
            // 
            // titleRightPanel
            // 
            this.titleRightPanel.Controls.Add(this.prineRexWebPageLinkLabel);
            this.titleRightPanel.Controls.Add(this.pictureBox1);
            this.titleRightPanel.Dock = DockStyle.Right;
            this.titleRightPanel.Location = new Point(347, 0);
            this.titleRightPanel.Name = "titleRightPanel";
            this.titleRightPanel.Size = new Size(144, 60);
            this.titleRightPanel.TabIndex = 2003;
            // 
            // prineRexWebPageLinkLabel
            // 
            this.prineRexWebPageLinkLabel.AutoSize = true;
            this.prineRexWebPageLinkLabel.LinkColor = Color.DarkGray;
            this.prineRexWebPageLinkLabel.Location = new Point(26, 6);
            this.prineRexWebPageLinkLabel.Name = "prineRexWebPageLinkLabel";
            this.prineRexWebPageLinkLabel.Size = new Size(116, 17);
            this.prineRexWebPageLinkLabel.TabIndex = 2004;
            this.prineRexWebPageLinkLabel.TabStop = true;
            this.prineRexWebPageLinkLabel.Text = "vendor.example";
            this.prineRexWebPageLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.prineRexWebPageLinkLabel_LinkClicked);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(13, 26);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(118, 23);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
                | AnchorStyles.Right)));
            this.descriptionLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.descriptionLabel.Location = new Point(21, 28);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(320, 26);
            this.descriptionLabel.TabIndex = 2000;
            this.descriptionLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new Font("Tahoma", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new Point(13, 9);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(0, 18);
            this.titleLabel.TabIndex = 2001;
            // 
            // buttonPanel
            // 
            this.buttonPanel.BackColor = SystemColors.Control;
            this.buttonPanel.Controls.Add(this.customButton);
            this.buttonPanel.Controls.Add(this.flowLayoutPanel1);
            this.buttonPanel.Dock = DockStyle.Bottom;
            this.buttonPanel.Location = new Point(0, 292);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new Size(491, 34);
            this.buttonPanel.TabIndex = 0;
            // 
            // customButton
            // 
            this.customButton.BackColor = Color.FromArgb(0, 240, 240, 240);
            this.customButton.DialogResult = DialogResult.None;
            this.customButton.FlatStyle = FlatStyle.Standard;
            this.customButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.customButton.ForeColor = SystemColors.ControlText;
            this.customButton.Location = new Point(10, 6);
            this.customButton.Name = "customButton";
            this.customButton.Size = new Size(75, 23);
            this.customButton.TabIndex = 2;
            this.customButton.Text = "&Ignore";
            this.customButton.TextAlign = ContentAlignment.MiddleCenter;
            this.customButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.customButton.UseVisualStyleBackColor = true;
            this.customButton.Click += new EventHandler(this.customButton_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.cancelButton);
            this.flowLayoutPanel1.Controls.Add(this.noButton);
            this.flowLayoutPanel1.Controls.Add(this.okButton);
            this.flowLayoutPanel1.Dock = DockStyle.Right;
            this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new Point(123, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new Padding(0, 0, 9, 0);
            this.flowLayoutPanel1.Size = new Size(368, 34);
            this.flowLayoutPanel1.TabIndex = 3;
            // 
            // cancelButton
            // 
            this.cancelButton.AutoSize = true;
            this.cancelButton.BackColor = Color.FromArgb(0, 240, 240, 240);
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.FlatStyle = FlatStyle.Standard;
            this.cancelButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cancelButton.ForeColor = SystemColors.ControlText;
            this.cancelButton.Location = new Point(281, 6);
            this.cancelButton.Margin = new Padding(3, 6, 3, 3);
            this.cancelButton.MinimumSize = new Size(75, 23);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 0;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.TextAlign = ContentAlignment.MiddleCenter;
            this.cancelButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // noButton
            // 
            this.noButton.AutoSize = true;
            this.noButton.BackColor = Color.FromArgb(0, 240, 240, 240);
            this.noButton.DialogResult = DialogResult.None;
            this.noButton.FlatStyle = FlatStyle.Standard;
            this.noButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.noButton.ForeColor = SystemColors.ControlText;
            this.noButton.Location = new Point(201, 6);
            this.noButton.Margin = new Padding(3, 6, 2, 3);
            this.noButton.MinimumSize = new Size(75, 23);
            this.noButton.Name = "noButton";
            this.noButton.Size = new Size(75, 23);
            this.noButton.TabIndex = 0;
            this.noButton.Text = "&No";
            this.noButton.TextAlign = ContentAlignment.MiddleCenter;
            this.noButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.noButton.UseVisualStyleBackColor = true;
            this.noButton.Click += new EventHandler(this.noButton_Click);
            // 
            // okButton
            // 
            this.okButton.AutoSize = true;
            this.okButton.BackColor = Color.FromArgb(0, 240, 240, 240);
            this.okButton.DialogResult = DialogResult.None;
            this.okButton.FlatStyle = FlatStyle.Standard;
            this.okButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.okButton.ForeColor = SystemColors.ControlText;
            this.okButton.Location = new Point(121, 6);
            this.okButton.Margin = new Padding(3, 6, 2, 3);
            this.okButton.MinimumSize = new Size(75, 23);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "OK";
            this.okButton.TextAlign = ContentAlignment.MiddleCenter;
            this.okButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // separator2
            // 
            this.separator2.BackColor = Color.Transparent;
            this.separator2.DarkColor = Color.DarkGray;
            this.separator2.Dock = DockStyle.Bottom;
            this.separator2.Enabled = false;
            this.separator2.LeftSpacing = 3;
            this.separator2.LightColor = Color.White;
            this.separator2.Location = new Point(0, 290);
            this.separator2.MaximumSize = new Size(0, 2);
            this.separator2.MinimumSize = new Size(0, 2);
            this.separator2.Name = "separator2";
            this.separator2.RightSpacing = 3;
            this.separator2.Size = new Size(491, 2);
            this.separator2.SWidth = 491;
            this.separator2.TabIndex = 1010;
            this.separator2.TabStop = false;
            // 
            // separator1
            // 
            this.separator1.BackColor = Color.Transparent;
            this.separator1.DarkColor = Color.DarkGray;
            this.separator1.Dock = DockStyle.Top;
            this.separator1.Enabled = false;
            this.separator1.LeftSpacing = 3;
            this.separator1.LightColor = Color.White;
            this.separator1.Location = new Point(0, 60);
            this.separator1.MaximumSize = new Size(0, 2);
            this.separator1.MinimumSize = new Size(0, 2);
            this.separator1.Name = "separator1";
            this.separator1.RightSpacing = 3;
            this.separator1.Size = new Size(491, 2);
            this.separator1.SWidth = 491;
            this.separator1.TabIndex = 2005;
            this.separator1.TabStop = false;
            // 
            // smallTitlePanel
            // 
            this.smallTitlePanel.BackColor = Color.White;
            this.smallTitlePanel.BorderColor = Color.Empty;
            this.smallTitlePanel.Controls.Add(this.panel2);
            this.smallTitlePanel.Controls.Add(this.smallTitleTitleLabel);
            this.smallTitlePanel.CornerHeightReduction = CornerReductionType.None;
            this.smallTitlePanel.Dock = DockStyle.Top;
            this.smallTitlePanel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.smallTitlePanel.Location = new Point(0, 62);
            this.smallTitlePanel.Name = "smallTitlePanel";
            this.smallTitlePanel.Size = new Size(491, 32);
            this.smallTitlePanel.TabIndex = 2006;
            this.smallTitlePanel.Visible = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.pictureBox2);
            this.panel2.Dock = DockStyle.Right;
            this.panel2.Location = new Point(347, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(144, 32);
            this.panel2.TabIndex = 2003;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new Point(13, 5);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(118, 23);
            this.pictureBox2.TabIndex = 2;
            this.pictureBox2.TabStop = false;
            // 
            // smallTitleTitleLabel
            // 
            this.smallTitleTitleLabel.AutoSize = true;
            this.smallTitleTitleLabel.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.smallTitleTitleLabel.Location = new Point(13, 9);
            this.smallTitleTitleLabel.Name = "smallTitleTitleLabel";
            this.smallTitleTitleLabel.Size = new Size(0, 18);
            this.smallTitleTitleLabel.TabIndex = 2001;
            // 
            // BannerForm
            // 
            this.AcceptButton = this.okButton;
            this.BackColor = Color.White;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(491, 326);
            this.ControlBox = false;
            this.pnlContent.Dock = DockStyle.Fill;
            this.pnlContent.Name = "pnlContent";
            this.Controls.Add(this.pnlContent);
            this.Controls.Add(this.smallTitlePanel);
            this.Controls.Add(this.separator2);
            this.Controls.Add(this.buttonPanel);
            this.Controls.Add(this.separator1);
            this.Controls.Add(this.titlePanel);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "BannerForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = " ";
            this.Load += new EventHandler(this.BannerForm_Load);
            this.FormClosing += new FormClosingEventHandler(this.BannerForm_FormClosing);
            this.titlePanel.ResumeLayout(false);
            this.titlePanel.PerformLayout();
            this.titleRightPanel.ResumeLayout(false);
            this.titleRightPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.smallTitlePanel.ResumeLayout(false);
            this.smallTitlePanel.PerformLayout();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Re-binding here overrides any AcceptButton a caller assigned between construction and
        /// showing.
        /// </summary>
        private void BannerForm_Load(object sender, EventArgs e)
        {
            // Enter maps to OK once the form is shown, whatever AcceptButton was set to before
            // loading.
            AcceptButton = this.okButton;
        }

        /// <summary>
        /// Vetoing works only through this handler. cancelButton carries its own DialogResult, so
        /// a click starts closing the modal form whatever the click handler decides; okButton's
        /// handler sets the form's DialogResult itself once nothing vetoed (a DialogResult of the
        /// button's own closes the form on Mono before the handler runs). Leaving okToClose false
        /// is what cancels a close here.
        /// </summary>
        private void BannerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // With a veto, Cancel is set to true and the form stays open after a No, Cancel or
            // Custom click that already set DialogResult.
            e.Cancel = !okToClose;
            // The reset limits a veto to the current close attempt, so a later button click or
            // system close is not blocked by an earlier refusal.
            okToClose = true; // always reset back to default of true
        }

        /// <summary>
        /// Convenience method that validates the IValidatable child controls on this form.
        /// </summary>
        /// <returns>The result of the validation run.</returns>
        public bool ValidateMe()
        {
            // The form is passed in both roles to ValidateShell, and its Validate result is
            // returned unchanged.
            ValidateShell validateShell = new ValidateShell(this, this);
            return validateShell.Validate();
        }

        /// <summary>
        /// Runs a validation sweep through all child controls of this form.
        /// </summary>
        /// <param name="errorStringList">A list of strings to be displayed to the user about why the validation has failed.</param>
        /// <param name="abortValidation">Passed on to the child controls being validated.</param>
        /// <param name="disableBypass">Passed on to the child controls being validated.</param>
        /// <returns>True if all validated child controls report success.</returns>
        public virtual bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            // The sweep starts at the form itself, so its direct children are the first level
            // checked.
            return this.ValidateMe(this, errorStringList, ref abortValidation, ref disableBypass);
        }

        /// <summary>
        /// Runs a validation sweep through all child controls
        /// of a control.
        /// </summary>
        /// <param name="controlToSearch">The control to search for children controls for validation.</param>
        /// <param name="errorStringList">A list of strings to be displayed to the user about why the validation has failed.</param>
        /// <param name="abortValidation">Passed on to the child controls being validated.</param>
        /// <param name="disableBypass">Passed on to the child controls being validated.</param>
        /// <returns>True if all validated child controls report success.</returns>
        public virtual bool ValidateMe(Control controlToSearch, List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            // Starting at true means an empty control list, or one with nothing to validate,
            // reports success.
            bool result = true;
            // Only direct children are scanned. An IValidatable child is validated as a whole and
            // not searched further. Table and flow layout panels are searched recursively, while
            // other containers are not. A form with no such children returns true.
            foreach (Control control in controlToSearch.Controls)
            {
                IValidatable validatable = control as IValidatable;
                if (validatable != null)
                {
                    // errorStringList and both ref flags are shared across the whole sweep, so
                    // every child sees changes made by earlier ones.
                    result = result && validatable.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
                    continue;
                }
                else if ((control is TableLayoutPanel) || (control is FlowLayoutPanel))
                {
                    // Nested layout panels are searched with the same shared list and flags, and
                    // their result folds into the same running result.
                    result = result && this.ValidateMe(control, errorStringList, ref abortValidation, ref disableBypass);
                }
            }
            return result;
        }


    }
}
