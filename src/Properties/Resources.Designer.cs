namespace WindowsFormsApp1.Properties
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
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("WindowsFormsApp1.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap bk => (global::System.Drawing.Bitmap)ResourceManager.GetObject("bk");

        internal static global::System.Drawing.Bitmap 背景2 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("背景2");

        internal static global::System.Drawing.Bitmap 图标 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("图标");
    }
}
