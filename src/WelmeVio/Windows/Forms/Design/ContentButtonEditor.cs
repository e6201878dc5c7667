/*
 * Supplies a modal design-time editor for a ContentButtonBackgroundStyle value. When the host
 * provides a Windows Forms editor service, EditValue opens a ContentButtonEditorForm on the
 * current value; in every case it returns the same object it was given.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace WelmeVio.Windows.Forms.Design
{
	internal class ContentButtonEditor : UITypeEditor
	{
		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return System.Drawing.Design.UITypeEditorEditStyle.Modal;
		}
		public override System.Object EditValue(
			System.ComponentModel.ITypeDescriptorContext context,
			IServiceProvider provider,
			object value)
		{
			IWindowsFormsEditorService edSvc = null;
			if (provider != null)
			{
				edSvc = provider.GetService(
							typeof(System.Windows.Forms.Design.IWindowsFormsEditorService))
						as IWindowsFormsEditorService;
			}

			// Without an editor service no form is opened, and the value passes straight through.
			if (edSvc != null)
			{
				using (ContentButtonEditorForm editorForm = new ContentButtonEditorForm())
				{
					editorForm.Style =
						value as WelmeVio.Windows.Forms.Components.ContentButtonBackgroundStyle;
					editorForm.ShowDialog();
				}
			}
			return value;
		}
	}
}
