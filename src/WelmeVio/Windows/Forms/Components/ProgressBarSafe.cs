/*
 * Clamps any value written through this property into the Minimum..Maximum range, so with a range
 * of 0 to 100, setting 150 stores 100.
 */
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
    public class ProgressBarSafe: ProgressBar
    {
        /// <summary>
        /// This hides rather than overrides the base property, so clamping applies only when the
        /// assignment is made through a ProgressBarSafe-typed reference.
        /// </summary>
        public new int Value
        {
            set
            {
                if (value < Minimum)
                {
                    base.Value = Minimum;
                }
                else if (value > Maximum)
                {
                    base.Value = Maximum;
                }
                else
                {
                    base.Value = value;
                }
            }
        }
    }
}
