using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// Gives controls a height that follows their wrapped text: a control with the resize enabled
	/// is made as tall as its text at its present width, plus its margin, never lower than its
	/// minimum height. The height is fitted again when the text, font or width changes.
	/// </summary>
	[ProvideProperty("VerticalAutoResizeEnabled", typeof(Control))]
	[ProvideProperty("VerticalAutoResizeMargin", typeof(Control))]
	[ProvideProperty("VerticalAutoResizeMinimumHeight", typeof(Control))]
	public class VerticalAutoResizeProvider : Component, IExtenderProvider, ISupportInitialize
	{
		private class Entry
		{
			public bool Enabled;
			public int Margin;
			public int MinimumHeight;
		}

		private readonly Dictionary<Control, Entry> entries = new Dictionary<Control, Entry>();
		private bool initializing;

		public VerticalAutoResizeProvider()
		{
		}

		public VerticalAutoResizeProvider(IContainer container)
			: this()
		{
			if (container != null)
				container.Add(this);
		}

		public bool CanExtend(object extendee)
		{
			return extendee is Control;
		}

		private Entry GetEntry(Control control)
		{
			Entry entry;
			if (!entries.TryGetValue(control, out entry))
			{
				entry = new Entry();
				entries[control] = entry;
				control.TextChanged += Control_Changed;
				control.FontChanged += Control_Changed;
				control.SizeChanged += Control_Changed;
			}
			return entry;
		}

		[DefaultValue(false)]
		public bool GetVerticalAutoResizeEnabled(Control control)
		{
			Entry entry;
			return entries.TryGetValue(control, out entry) && entry.Enabled;
		}

		public void SetVerticalAutoResizeEnabled(Control control, bool value)
		{
			GetEntry(control).Enabled = value;
			Fit(control);
		}

		[DefaultValue(0)]
		public int GetVerticalAutoResizeMargin(Control control)
		{
			Entry entry;
			return entries.TryGetValue(control, out entry) ? entry.Margin : 0;
		}

		public void SetVerticalAutoResizeMargin(Control control, int value)
		{
			GetEntry(control).Margin = value;
			Fit(control);
		}

		[DefaultValue(0)]
		public int GetVerticalAutoResizeMinimumHeight(Control control)
		{
			Entry entry;
			return entries.TryGetValue(control, out entry) ? entry.MinimumHeight : 0;
		}

		public void SetVerticalAutoResizeMinimumHeight(Control control, int value)
		{
			GetEntry(control).MinimumHeight = value;
			Fit(control);
		}

		public void BeginInit()
		{
			initializing = true;
		}

		public void EndInit()
		{
			initializing = false;
			foreach (Control control in new List<Control>(entries.Keys))
				Fit(control);
		}

		private void Control_Changed(object sender, EventArgs e)
		{
			Fit((Control)sender);
		}

		private void Fit(Control control)
		{
			Entry entry;
			if (initializing || !entries.TryGetValue(control, out entry) || !entry.Enabled)
				return;
			int width = Math.Max(1, control.Width - control.Padding.Horizontal);
			Size textSize = TextRenderer.MeasureText(control.Text ?? string.Empty, control.Font, new Size(width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl);
			int height = Math.Max(entry.MinimumHeight, textSize.Height + control.Padding.Vertical + entry.Margin);
			if (height != control.Height)
				control.Height = height;
		}
	}
}
