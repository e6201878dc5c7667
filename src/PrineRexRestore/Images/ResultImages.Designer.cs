using System.Windows.Forms;
using System.ComponentModel;
using static WelmeVio.Replicator.TreeReplicator;
using System.Drawing;

namespace PrineRexRestore.Images
{
    public class ResultImages : UserControl
    {

        private static readonly ResultImages instance = new ResultImages();
        private ImageList resultImageList;
        private IContainer components;
        public static ResultImages Instance
        {
            get
            {
                return instance;
            }
        }

        private ResultImages()
        {
            InitializeComponent();
        }

        public ImageList ResultImageList { get { return resultImageList; } }

        public Image GetImage(TaskOutcome outcome)
        {
            return resultImageList.Images[(int)outcome];
        }

        public int GetResultImageIndex(TaskOutcome outcome)
        {
            return (int)outcome;
        }

        public int GetBlankImageIndex()
        {
            return 5;
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ResultImages));
            this.resultImageList = new ImageList(this.components);
            this.SuspendLayout();
            // 
            // resultImageList
            // 
            this.resultImageList.ImageStream = ((ImageListStreamer)(resources.GetObject("resultImageList.ImageStream")));
            this.resultImageList.TransparentColor = Color.Transparent;
            this.resultImageList.Images.SetKeyName(0, "Success16.png");
            this.resultImageList.Images.SetKeyName(1, "Stop16.png");
            this.resultImageList.Images.SetKeyName(2, "MinorWarning16.png");
            this.resultImageList.Images.SetKeyName(3, "Warning16.png");
            this.resultImageList.Images.SetKeyName(4, "Error16.png");
            this.resultImageList.Images.SetKeyName(5, "blank.png");
            this.resultImageList.Images.SetKeyName(6, "unknown.png");
            // 
            // ResultImages
            // 
            this.Name = "ResultImages";
            this.ResumeLayout(false);
        }
    }
}
