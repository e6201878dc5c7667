/*
 * Shows a hint text in the box while it is empty and unfocused, storing that hint in the base text
 * and tracking it with a flag. Gaining focus removes the hint and losing focus restores it, while
 * the hiding Text property reports empty whenever the hint is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
    public class TextBoxWithPlaceholder:  TextBox
    {
        private string _placeholderText;
        /// <summary>
        /// Starts true, so Text reads empty until the first _removePlaceholder call clears the flag
        /// and blanks the base text.
        /// </summary>
        private bool _isPlaceholder=true;

        public TextBoxWithPlaceholder()
        {
            GotFocus += OnGotFocus;
            LostFocus += OnLostFocus;
        }

        public new string Text
        {
            get => _isPlaceholder ? string.Empty : base.Text;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // Clearing the base text first lets the empty check in _setPlaceholder pass.
                    base.Text = value;
                    _setPlaceholder();
                }
                else
                {
                    // Removal must come before the assignment, because it blanks the base text and
                    // would erase the new value.
                    _removePlaceholder();
                    base.Text = value;
                }
            }
        }

        public string PlaceholderText
        {
            get => _placeholderText;
            set
            {
                _placeholderText = value;
                if (string.IsNullOrEmpty(value))
                    _removePlaceholder();
                else
                    _setPlaceholder();
            }
        }

        public Color PlaceholderColor { get; set; }

        private void _setPlaceholder()
        {
            // The hint is written only when there is no real text and the hint itself is
            // non-empty.
            if (string.IsNullOrEmpty(base.Text) && !string.IsNullOrEmpty(PlaceholderText))
            {
                base.Text = PlaceholderText;
                ForeColor = PlaceholderColor;
                _isPlaceholder = true;
            }
        }

        private void _removePlaceholder()
        {
            if (_isPlaceholder)
            {
                base.Text = "";
                // Restores the system window text color, not whatever ForeColor was before the
                // hint.
                ForeColor = SystemColors.WindowText;
                _isPlaceholder = false;
            }
        }

        private void OnGotFocus(object sender, EventArgs e)
        {
            _removePlaceholder();
        }

        private void OnLostFocus(object sender, EventArgs e)
        {
            _setPlaceholder();
        }

    }
}
