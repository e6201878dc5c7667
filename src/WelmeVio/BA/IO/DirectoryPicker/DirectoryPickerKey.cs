using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.Images;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.BorderedPanels;

namespace WelmeVio.BA.IO.DirectoryPicker
{
	/// <summary>
	/// The legend of the directory tree: what each folder colour says about the selection.
	/// </summary>
	public class DirectoryPickerKey : BorderedPanel
	{
		[LocalizedSetting]
		private static string lsUnselected = "Not selected";
		[LocalizedSetting]
		private static string lsPartiallySelectedUnchecked = "Contains selections";
		[LocalizedSetting]
		private static string lsPartiallySelectedChecked = "Selected, with exclusions";
		[LocalizedSetting]
		private static string lsFullySelected = "Selected";

		static DirectoryPickerKey()
		{
			LocalizedSettings.Load(typeof(DirectoryPickerKey));
		}

		public DirectoryPickerKey()
		{
			TableLayoutPanel table = new TableLayoutPanel();
			table.Dock = DockStyle.Fill;
			table.BackColor = Color.Transparent;
			table.ColumnCount = 4;
			table.RowCount = 2;
			AddEntry(table, DirectoryPickerImagesType.YellowFolder, lsUnselected);
			AddEntry(table, DirectoryPickerImagesType.BlueFolder, lsPartiallySelectedUnchecked);
			AddEntry(table, DirectoryPickerImagesType.PurpleFolder, lsPartiallySelectedChecked);
			AddEntry(table, DirectoryPickerImagesType.GreenFolder, lsFullySelected);
			Controls.Add(table);
		}

		private static void AddEntry(TableLayoutPanel table, DirectoryPickerImagesType image, string text)
		{
			PictureBox picture = new PictureBox();
			picture.Image = DirectoryPickerImages.GetImage(image);
			picture.SizeMode = PictureBoxSizeMode.CenterImage;
			picture.Size = new Size(20, 20);
			Label label = new Label();
			label.Text = text;
			label.AutoSize = true;
			label.Anchor = AnchorStyles.Left;
			table.Controls.Add(picture);
			table.Controls.Add(label);
		}
	}
}
