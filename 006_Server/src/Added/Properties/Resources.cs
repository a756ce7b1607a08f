/*
 * Loads the Server's embedded resources through one ResourceManager, created on first use and
 * cached, which the bitmap property uses to fetch its image by name.
 */
namespace Server.Properties
{
    /// <summary>
    /// The Server's resources (Properties/Resources.resx)
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Built only on the first access; every later read reuses the cached manager.
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Server.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap logo_blue_master_2
        {
            get
            {
                // GetObject returns null when no resource has this name, so the property then
                // yields null rather than throwing.
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("logo_blue_master_2");
            }
        }
    }
}
