/*
 * A bordered panel that draws one media pool. It shows an optional heading with a cycle icon, then
 * one row per media item, each with a media icon and a label. Setting FrequencyType recolours the
 * panel at once. The other properties only store values, and nothing appears until RedrawMe
 * rebuilds every child control, which happens when called or on any resize. RedrawMe lays the rows
 * out top to bottom with a running y offset and, when AutoSize is on, fits the panel's height to
 * them.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.BorderedPanels;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Controls.Helpers
{
	/// <summary>
	/// Summary description for PoolControl.
	/// </summary>
	[Designer("System.Windows.Forms.Design.ParentControlDesigner, System.Design", typeof(System.ComponentModel.Design.IDesigner))]
	public class PoolControl : WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel
	{
		/// <summary>
		/// These fields are read only by RedrawMe, so changing them has no visible effect until the
		/// next redraw.
		/// </summary>
		private WelmeVio.BA.Images.MediaImagesType mediaIcon;
		private WelmeVio.BA.Images.CycleType cycleIcon;
		private FrequencyType frequencyType;
		private System.Windows.Forms.ImageList imageList1;
		private static Hashtable imageHashtable=new Hashtable();
		/// <summary>
		/// This starts as an empty array so that a redraw before MediaItems is set draws no rows.
		/// MediaItems must not be set to null, because the foreach in RedrawMe would then throw.
		/// </summary>
		private string[] mediaItems=new string[0];
		private string heading=string.Empty;
		/// <summary>
		/// An item equal to this string is drawn as an indented dash icon with no label, in place
		/// of a media row.
		/// </summary>
		public const string DOTDOTDOT_MARKER=".";
		private System.ComponentModel.IContainer components;

		#region properties

		public WelmeVio.BA.Images.MediaImagesType MediaIcon
		{
			get
			{
				return mediaIcon;
			}
			set
			{
				mediaIcon=value;

			}
		}

		public WelmeVio.BA.Images.CycleType CycleIcon
		{
			get
			{
				return cycleIcon;
			}
			set
			{
				cycleIcon=value;

			}
		}
		public FrequencyType FrequencyType
		{
			get
			{
				return frequencyType;
			}
			set
			{

				frequencyType=value;
				// The colour is applied immediately, unlike the other properties, which wait for
				// RedrawMe.
				this.BackColor=FrequencyTypeColor.GetColor(frequencyType);
			
			}
		}

		/// <summary>
		/// The array is stored as given, without a copy, and nothing is redrawn until RedrawMe
		/// runs.
		/// </summary>
		public string[] MediaItems
		{
			get
			{
				return mediaItems;
			}
			set
			{
				
				mediaItems=value;
			}
		}
		public string Heading
		{
			get
			{
				return heading;
			}
			set
			{
				
				heading=value;
			}
		}
		#endregion
		public PoolControl()
		{

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PoolControl));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "tape.png");
            this.imageList1.Images.SetKeyName(1, "harddisk.png");
            this.imageList1.Images.SetKeyName(2, "rev.png");
            this.imageList1.Images.SetKeyName(3, "cd.png");
            this.imageList1.Images.SetKeyName(4, "USBDriveFlatt.png");
            // 
            // PoolControl
            // 
            this.Name = "PoolControl";
            this.Resize += new System.EventHandler(this.PoolControl_Resize);
            this.ResumeLayout(false);
        }
        #endregion

        public void RedrawMe()
        {
            // The Resize handler is detached so that the height change near the end cannot call
            // RedrawMe again from inside itself.
            this.Resize-=new EventHandler(PoolControl_Resize);

            this.SuspendLayout();

            // The children are copied out before Clear so that each one can still be disposed
            // after it leaves the collection.
            Control[] oldControls = new Control[this.Controls.Count];
            this.Controls.CopyTo(oldControls, 0);
            this.Controls.Clear();
            foreach(Control oldControl in oldControls)
            {
                oldControl.Dispose();
            }
            // The running y offset starts 1 pixel below the top edge.
            int y = 1;


            Image cycleImage=WelmeVio.BA.Images.MediaImages.GetImage(this.cycleIcon);
            
            // The heading block adds 4 pixels plus the label height. With a height of 21, the
            // first media row lands at y = 26.
            if(this.heading != string.Empty)
            {
                y += 4;
                LabelWithVerticalAutosize headinglabel = new LabelWithVerticalAutosize();
                headinglabel.Autoresize=true;
                headinglabel.Height= 21;
                // The label stops 15 pixels short of the right edge, but the icon starts at
                // Width-20, so the two overlap by 5 pixels.
                headinglabel.Width=this.Width-15;

                headinglabel.Text=this.heading;
                headinglabel.TextAlign= ContentAlignment.MiddleLeft;
                headinglabel.Location= new Point(2,3);
                this.Controls.Add(headinglabel);

                PictureBox frequencypicturebox=new PictureBox();

                if(cycleImage!=null)
                {
                    frequencypicturebox=new PictureBox();
                    frequencypicturebox.Bounds=new Rectangle(this.Width-20,2,16,16);
                    frequencypicturebox.Image=cycleImage;
                    this.Controls.Add(frequencypicturebox);
                    // The icon is brought to the front so the overlapping heading label does not
                    // cover it.
                    frequencypicturebox.BringToFront();

                }


                // The label's current height is used, which is 21 as set here unless Autoresize
                // has changed it.
                y += headinglabel.Height;
            }
            Image mediaImage=WelmeVio.BA.Images.MediaImages.GetImage(this.mediaIcon);
            PictureBox picturebox=new PictureBox();
            Label label=new Label();

            foreach(string s in mediaItems)
            {
                // Marker rows draw only a dash, at x = 28, and still advance y by one row.
                if(s == DOTDOTDOT_MARKER)
                {
                    picturebox = new PictureBox();
                    picturebox.Bounds= new Rectangle(28,y,16,16);
                    picturebox.Image=WelmeVio.BA.Images.MediaImages.GetImage(WelmeVio.BA.Images.MediaImagesType.dash);
                    this.Controls.Add(picturebox);			
                }
                else
                {

                    // A normal row draws the media icon at x = 2 and its label at x = 19, 1 pixel
                    // lower so the text lines up with the icon.
                    picturebox = new PictureBox();
                    picturebox.Bounds= new Rectangle(2,y,16,16);
                    picturebox.Image=mediaImage;
                    this.Controls.Add(picturebox);			

                    label=new Label();
                    label.AutoSize=true;
                    label.Text=s;
                    label.Location = new Point(19,y+1);
                    this.Controls.Add(label);
                }

                // Each row is 17 pixels high. For example, a heading plus three items gives y = 26
                // + 51 = 77.
                y += 17;
            }
            if(this.AutoSize)
            {

                // In that example the panel becomes 78 pixels high. Without AutoSize the height is
                // left alone and rows may overflow.
                this.Height= y+1;
            }
            this.ResumeLayout();
            // The handler is reattached only after layout resumes, so later outside resizes
            // trigger a redraw again.
            this.Resize+=new EventHandler(PoolControl_Resize);

        }

        /// <summary>
        /// Any resize rebuilds all children, so widths that depend on this.Width follow the new
        /// size.
        /// </summary>
        private void PoolControl_Resize(object sender, System.EventArgs e)
        {
            RedrawMe();
        }
	}
}
