using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WelmeVio.IO;

namespace WelmeVio.Windows.Forms {

    /// <summary>
    /// What the browse button of a TextBoxWithBrowse opens.
    /// </summary>
    public enum BrowseModeType {
        File,
        Folder
    }

    /// <summary>
    /// A path box with a browse button: in File mode the button opens a file dialog (its title and
    /// filter), in Folder mode the folder browser (its text, starting at StartFolder while the box
    /// is empty); the path chosen goes into the box. Cue is the grey hint the empty box shows.
    /// </summary>
    public class TextBoxWithBrowse : UserControl {

        const int EM_SETCUEBANNER = 0x1501;

        readonly TextBox textBox = new TextBox();
        readonly Button browseButton = new Button();
        bool browseButtonIsShort;
        string cue;

        public TextBoxWithBrowse() {
            StartFolder = SpecialFolderType.MyComputer;

            browseButton.Dock = DockStyle.Right;
            browseButton.Text = "Browse...";
            browseButton.Width = 80;
            browseButton.Click += browseButton_Click;

            textBox.Dock = DockStyle.Fill;
            textBox.TextChanged += (sender, e) => OnTextChanged(e);
            textBox.HandleCreated += (sender, e) => ApplyCue();

            Controls.Add(textBox);
            Controls.Add(browseButton);
            Height = textBox.PreferredHeight;
        }

        [DefaultValue(BrowseModeType.File)]
        public BrowseModeType BrowseMode { get; set; }

        /// <summary>
        /// The browse button reads "..." instead of "Browse...".
        /// </summary>
        [DefaultValue(false)]
        public bool BrowseButtonIsShort {
            get { return browseButtonIsShort; }
            set {
                browseButtonIsShort = value;
                browseButton.Text = value ? "..." : "Browse...";
                browseButton.Width = value ? 30 : 80;
            }
        }

        /// <summary>
        /// The text the folder browser shows above its tree.
        /// </summary>
        public string BrowseForText { get; set; }

        public string FileBrowseTitle { get; set; }

        public string FileFilter { get; set; }

        public SpecialFolderType StartFolder { get; set; }

        public string Cue {
            get { return cue; }
            set {
                cue = value;
                ApplyCue();
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        void ApplyCue() {
            if (textBox.IsHandleCreated && Environment.OSVersion.Platform == PlatformID.Win32NT)
                SendMessage(textBox.Handle, EM_SETCUEBANNER, IntPtr.Zero, cue ?? string.Empty);
        }

        void browseButton_Click(object sender, EventArgs e) {
            if (BrowseMode == BrowseModeType.Folder) {
                FolderBrowser browser = string.IsNullOrEmpty(Text)
                    ? new FolderBrowser(StartFolder, BrowseForText ?? string.Empty)
                    : new FolderBrowser(Text, BrowseForText ?? string.Empty);
                if (browser.Show(FindForm()))
                    Text = browser.Path;
                return;
            }
            using (OpenFileDialog dialog = new OpenFileDialog()) {
                dialog.Title = FileBrowseTitle;
                dialog.Filter = FileFilter ?? string.Empty;
                dialog.FileName = Text;
                if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                    Text = dialog.FileName;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);
    }
}
