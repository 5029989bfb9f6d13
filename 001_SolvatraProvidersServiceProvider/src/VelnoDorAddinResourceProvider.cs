/*
 * Sets up an Office add-in's names, ribbon key tip and a 32x32 menu image, and supplies a resource
 * provider for it.
 */
using System.Drawing;
using DevExpress.LookAndFeel;
using SolvaTra.Resources;
using SolvaTra.Common.Interfaces.Ribbon;

namespace Solvatra.Providers.ServiceProviders.VelnoDor
{
    public class VelnoDorAddinResourceProvider :
        SolvaTra.Common.Interfaces.IAddinResourceProvider
    {
        public void InitializeOfficeAddin(SolvaTra.Common.Interfaces.IOfficeAddIn addin)
        {
            // The chained assignment gives the toolbars and the add-in the same name, "CD".
            addin.ToolbarsName = addin.AddinName = "CD";

            // Size, colour depth and transparency are set before the image is added.
            var imageList = new System.Windows.Forms.ImageList();
            imageList.TransparentColor = Color.Transparent;
            imageList.ImageSize = new Size(32, 32);
            imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;

            // The image is stored under the key "VelnoDor", which must match the key passed to
            // SetRibbonMenuImage below.
            imageList.Images.Add("VelnoDor", Properties.Resources.cd_icon);
            
            addin.SetRibbonMenuImage(imageList, "VelnoDor") ;
            
            // These are the key-tip letters shown for the ribbon tab.
            addin.RibbonTabKeyTip = "CD";
        }

        /// <summary>
        /// Each call returns a new provider instance, and nothing is cached.
        /// </summary>
        public SolvaTra.Resources.GalriTo GetResourceProvider()
        {
            return new VelnoDorResourceProvider();
        }
    }
}
