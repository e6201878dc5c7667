/*
 * Asks the user for one line of text in a modal BannerForm that hosts this control's label and
 * text box. ShowModal gets the form from GetForm, which copies Prompt and Text into the controls
 * and wires the button handler, then shows the form and disposes it. On OK the handler checks the
 * entry with Validator, shows ValidatorErrorMessage and keeps the dialog open on rejection, and
 * copies the entry back to Text for callers to read afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Software;

namespace WelmeVio.Windows.Forms.Components.BannerForm
{
    public class TextRequestControl : UserControl
    {
        private IContainer components;
        private Label label1;
        private TextBox textBox1;

        /// <summary>
        /// The default accepts any input, so OK closes the dialog unless a stricter validator is
        /// set.
        /// </summary>
        public Func<string, bool> Validator { get; set; } = text => true;
        public string ValidatorErrorMessage { get; set; } = string.Empty;

        private Size dialogSize = new Size(580, 170);

        public TextRequestControl()
        {
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(TextRequestControl));

            DialogButtons = BannerFormType.OkCancel;
        }

        public BannerFormType DialogButtons { get; set; }

        public Size DialogSize
        {
            get { return dialogSize; }
            set { dialogSize = value; }
        }

        public String Prompt { private get; set; }
        public String Text { get; set; }

        public DialogResult ShowModal(IWin32Window owner)
        {
            using (form = GetForm())
            {
                return form.ShowDialog(owner);
            }
        }

        private Form form { get; set; }

        protected Form GetForm()
        {
            label1.Text = Prompt;
            textBox1.Text = Text;

            // The control itself becomes the form's content, so the same label and text box appear
            // in the dialog.
            var f = new BannerForm(this, DialogButtons, "", "");

            CustomizeBannerForm(f);

            return f;
        }

        private void CustomizeBannerForm(BannerForm form)
        {
            form.Size = DialogSize;
            form.Text = Software.Software.Instance.ProductName;
            form.ShowSmallTitlePanel = true;
            form.StartPosition = FormStartPosition.CenterParent;
            form.OnButtonClicked += form_OnButtonClicked;
        }

        private void form_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {
            if (e.buttonClicked == BannerFormType.Ok)
            {
                var t = textBox1.Text;

                if (!Validator(t))
                {
                    MessageBox.Show(ValidatorErrorMessage, Software.Software.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    // Clearing OkToClose through the by-reference event args keeps the dialog open
                    // for another attempt.
                    e.OkToClose = false;
                }

                // This runs on any OK click, so Text holds the last entry even when validation
                // rejected it.
                this.Text = t;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            textBox1 = new TextBox();
            SuspendLayout();

            label1.AutoSize = true;
            label1.Location = new Point(12, 7);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 0;

            textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox1.Location = new Point(11, 23);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(494, 20);
            textBox1.TabIndex = 1;

            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(textBox1);
            Controls.Add(label1);
            Name = "TextRequestControl";
            Size = new Size(516, 50);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
