using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.IO;
using WelmeVio.Windows.Forms.Validation;

namespace WelmeVio.Windows.Forms.Components {

    /// <summary>
    /// A path box with a button that opens the folder browser: the folder chosen goes into the
    /// box and BrowseCompleted is raised; the Set button (where shown) takes a typed path the same
    /// way. The box is checked by its validator component.
    /// </summary>
    public class FolderBrowserTextBox : UserControl, IValidatable {

        readonly TextBox textBox = new TextBox();
        readonly Button browseButton = new Button();
        readonly Button setButton = new Button();
        readonly ValidatorComponent validator = new ValidatorComponent();
        bool useShortButtonName;

        public event EventHandler BrowseCompleted;

        public FolderBrowserTextBox() {
            BrowserMessage = string.Empty;
            StartFolder = SpecialFolderType.Generic;

            browseButton.Dock = DockStyle.Right;
            browseButton.Text = "Browse...";
            browseButton.Width = 80;
            browseButton.Click += browseButton_Click;

            setButton.Dock = DockStyle.Right;
            setButton.Text = "Set";
            setButton.Width = 50;
            setButton.Visible = false;
            setButton.Click += setButton_Click;

            textBox.Dock = DockStyle.Fill;
            textBox.TextChanged += (sender, e) => OnTextChanged(e);

            Controls.Add(textBox);
            Controls.Add(setButton);
            Controls.Add(browseButton);
            Height = textBox.PreferredHeight;
        }

        /// <summary>
        /// The text the folder browser shows above its tree.
        /// </summary>
        [DefaultValue("")]
        public string BrowserMessage { get; set; }

        /// <summary>
        /// Where the browser starts when the box is empty.
        /// </summary>
        public SpecialFolderType StartFolder { get; set; }

        /// <summary>
        /// The browse button reads "..." instead of "Browse...".
        /// </summary>
        [DefaultValue(false)]
        public bool UseShortButtonName {
            get { return useShortButtonName; }
            set {
                useShortButtonName = value;
                browseButton.Text = value ? "..." : "Browse...";
                browseButton.Width = value ? 30 : 80;
            }
        }

        /// <summary>
        /// Shows the Set button, which takes the typed path as if it were browsed to.
        /// </summary>
        [DefaultValue(false)]
        public bool SetButtonVisible {
            get { return setButton.Visible; }
            set { setButton.Visible = value; }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ValidatorComponent ValidatorComponent {
            get { return validator; }
        }

        public bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass) {
            Text = validator.GetConvertedString(Text, ref abortValidation);
            return validator.Validate(Text, errorStringList, ref abortValidation, ref disableBypass);
        }

        void browseButton_Click(object sender, EventArgs e) {
            FolderBrowser browser = string.IsNullOrEmpty(Text)
                ? new FolderBrowser(StartFolder, BrowserMessage)
                : new FolderBrowser(Text, BrowserMessage);
            if (browser.Show(FindForm())) {
                Text = browser.Path;
                OnBrowseCompleted();
            }
        }

        void setButton_Click(object sender, EventArgs e) {
            OnBrowseCompleted();
        }

        void OnBrowseCompleted() {
            EventHandler handler = BrowseCompleted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
