/*
 * Provides the OK/Cancel dialog in which a BAPrinterAddress is edited. It opens with the current
 * address in its text box, and after OK the caller reads the edited text back through Address.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.OleDb;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Core;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.GlobalSelections.Printer
{
    public partial class EditPrinterPopup : BannerForm
    {
#region members
        /// <summary>
        /// Each field supplies the localized value for the control property named in its attribute.
        /// The defaults match the designer's texts.
        /// </summary>
        [TargetedLocalizedSetting("addressLabel", "Text")]
        protected static string lsAddressLabelText = "Address:";
        
        [TargetedLocalizedSetting("Description")]
        protected static string lsDescription = "Edit your printer location";
        
        [TargetedLocalizedSetting("Text")]
        protected static string lsText = "PrineRex - Printer";
        
        [TargetedLocalizedSetting("Title")]
        protected static string lsTitle = "Edit location";
#endregion

#region constructors
        private EditPrinterPopup()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the controls exist when their localized texts are
            // applied.
            LocalizedSettings.LocalizeControl(this, typeof(EditPrinterPopup));
        }

        public EditPrinterPopup(BAPrinterAddress address)
            : this()
        {
            Address = address.Address;
        }
#endregion

#region properties
        public string Address
        {
            get
            {
                return addressTextBox.Text;
            }
            private set
            {
                addressTextBox.Text = value;
            }
        }
#endregion
    }
}
