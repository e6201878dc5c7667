namespace PrineRexRestore.Properties {
    /// <summary>
    ///   The restore console's images, looked up in its resources (PrineRexRestore.Properties.Resources.resources).
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("PrineRexRestore.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        private static System.Drawing.Bitmap GetBitmap(string name) {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject(name)));
        }
        
        internal static System.Drawing.Bitmap Success16 { get { return GetBitmap("Success16"); } }
        internal static System.Drawing.Bitmap restore1 { get { return GetBitmap("restore1"); } }
        internal static System.Drawing.Bitmap VistaImaging { get { return GetBitmap("VistaImaging"); } }
        internal static System.Drawing.Bitmap sqlrestore2 { get { return GetBitmap("sqlrestore2"); } }
        internal static System.Drawing.Bitmap Logo { get { return GetBitmap("Logo"); } }
        internal static System.Drawing.Bitmap scrolls_run { get { return GetBitmap("scrolls_run"); } }
        internal static System.Drawing.Bitmap error2 { get { return GetBitmap("error2"); } }
        internal static System.Drawing.Bitmap help2 { get { return GetBitmap("help2"); } }
        internal static System.Drawing.Bitmap RestoreReports16 { get { return GetBitmap("RestoreReports16"); } }
    }
}
