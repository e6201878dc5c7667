using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>Represents content button background style.</summary>
	public class ContentButtonBackgroundStyle
	{
		/// <summary>Gets or sets the style of the control's border corners.</summary>
		[DescriptionAttribute("Defines which border corners should be rounded.")]
		public BorderedPanels.RectangleCorners Corners {get;set;}

		/// <summary>Gets or sets the style of the control's border edges.</summary>
		[Description("Defines which border edges should be painted.")]
		public BorderedPanels.RectangleEdges Edges {get;set;}

		/// <summary>Gets or sets the color of the control's border edges.</summary>
		[DescriptionAttribute("Defines the color of the border edges.")]
		public Color BorderColor {get;set;}

		/// <summary>Gets or sets whether the client area should be filled according to other properties.</summary>
		[DescriptionAttribute("Controls whether the client area should be filled according to other properties.")]
		public bool FillClientArea {get;set;}

        /// <summary>Gets or sets whether the client area should be filled using gradient fill.</summary>
		[DescriptionAttribute("Controls whether the client area is filled with solid or gradient fill.")]
		public bool GradientFill{get;set;}

        /// <summary>Gets or sets the mode of gradient fill.</summary>
		[DescriptionAttribute("Defines the mode of gradient fill.")]
	    public LinearGradientMode GradientMode{get;set;}
		
        /// <summary>Gets or sets the color of client area or the first color of gradient fill.</summary>
		[DescriptionAttribute("The starting (top/left) color of the gradient fill or the background color when gradiend fill is not used.")]
		public Color GradientColor1{get;set;}

		/// <summary>Gets or sets the second color of gradient fill.</summary>
		[DescriptionAttribute("The ending (bottom/right) color of the gradient fill.")]
		public Color GradientColor2{get;set;}

		/// <summary>Gets or sets the background image.</summary>
		[Description("Defines the background image.")]
		public Image Image {get;set;}

		/// <summary>Initializes a new instance of the <see cref="ContentButtonBackgroundStyle" /> class.</summary>
		public ContentButtonBackgroundStyle()
		{
			// The defaults give square corners, a border on all edges and a solid fill in the
			// system control colour. GradientMode stays at Horizontal, the enum's zero value.
			Corners = BorderedPanels.RectangleCorners.None;
			Edges = BorderedPanels.RectangleEdges.All;
			BorderColor = SystemColors.ActiveBorder;
			FillClientArea = true;
			GradientFill = false;
			// Both colours match, so switching GradientFill on still fills evenly until
			// GradientColor2 is changed.
			GradientColor1 = SystemColors.Control;
			GradientColor2 = SystemColors.Control;
		}

		/// <summary>Initializes a new instance of the <see cref="ContentButtonBackgroundStyle" /> class and copies its properties from another instance.</summary>
		/// <param name="style">Source style.</param>
		public ContentButtonBackgroundStyle(ContentButtonBackgroundStyle style)
		{
			// A null style throws NullReferenceException inside AssignFrom.
			AssignFrom(style);
		}

        /// <summary>Copies properties from another instance.</summary>
		/// <param name="style">Source style.</param>
		public void AssignFrom(ContentButtonBackgroundStyle style)
		{
			// Every property is copied, so the target fully matches the source afterwards.
			Corners = style.Corners;
			Edges = style.Edges;
			BorderColor = style.BorderColor;
			FillClientArea = style.FillClientArea;
			GradientFill = style.GradientFill;
			GradientMode = style.GradientMode;
			GradientColor1 = style.GradientColor1;
			GradientColor2 = style.GradientColor2;
			// The Image reference is shared, not cloned, so both styles point at the same image
			// and disposing it affects both.
			Image = style.Image;
		}
	}
}
