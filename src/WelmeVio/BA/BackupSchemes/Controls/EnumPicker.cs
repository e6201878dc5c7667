using System;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    /// <summary>
    /// Drop-down of the values of one enum, each shown by its localized description.
    /// </summary>
    public class EnumPicker : ComboBox
    {
        /// <summary>
        /// One entry of the list: the value, shown by its localized text.
        /// </summary>
        private class EnumItem
        {
            public readonly Enum Value;

            public EnumItem(Enum value)
            {
                Value = value;
            }

            public override string ToString()
            {
                return LocalizedEnums.ToString(Value);
            }
        }

        /// <summary>
        /// Fills the list with every value of selectedValue's enum type and selects selectedValue.
        /// </summary>
        public void SetEnumType(Enum selectedValue)
        {
            this.Items.Clear();
            foreach (Enum value in Enum.GetValues(selectedValue.GetType()))
            {
                this.Items.Add(new EnumItem(value));
            }
            this.SelectedEnum = selectedValue;
        }

        /// <summary>
        /// The selected value; null when nothing is selected.
        /// </summary>
        public Enum SelectedEnum
        {
            get
            {
                EnumItem item = this.SelectedItem as EnumItem;
                return item == null ? null : item.Value;
            }
            set
            {
                foreach (EnumItem item in this.Items)
                {
                    if (item.Value.Equals(value))
                    {
                        this.SelectedItem = item;
                        return;
                    }
                }
            }
        }
    }
}
