using System.Drawing;
using System.Resources;

namespace Rodent.Properties
{
    /// <summary>
    /// Strongly-typed access to the resources in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Rodent.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static Icon Rodent
        {
            get { return (Icon)ResourceManager.GetObject("Rodent"); }
        }

        internal static Bitmap SmallExplosion
        {
            get { return (Bitmap)ResourceManager.GetObject("SmallExplosion"); }
        }
    }
}
