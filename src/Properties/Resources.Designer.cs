namespace FTPManager.Properties
{
    /// <summary>
    /// Strongly typed access to the images in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("FTPManager.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap no_connection
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("no_connection"); }
        }

        internal static System.Drawing.Bitmap Done
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Done"); }
        }

        internal static System.Drawing.Bitmap loader2
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("loader2"); }
        }

        internal static System.Drawing.Bitmap loader
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("loader"); }
        }
    }
}
