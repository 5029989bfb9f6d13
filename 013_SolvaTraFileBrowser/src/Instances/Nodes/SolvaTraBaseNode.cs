using System.Windows.Forms;
using System.Drawing;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.FileBrowser.Base;
using SolvaTra.FileBrowser.Controls;
using SolvaTra.FileBrowser.Interfaces;

namespace SolvaTra.FileBrowser.Instances.Nodes
{
   /// <summary>
   /// Tree node base that shares the tree's image list, caching each icon under the string form of
   /// its Tag.
   /// </summary>
   public class SolvaTraBaseNode : TreeNode, ISolvaTraNode
   {
      public virtual bool IsFoldersTreeContainer
      {
         get
         {
            return false;
         }
      }

      protected Image LoadImage(TreeView treeView, Image image)
      {
         ArgChecker.AssertArgNotNull(treeView, "treeView");
         ArgChecker.AssertArgNotNull(image, "image");

         Image loadImage=null;

         // The image's Tag must be set, since its string form is the cache key; a null Tag throws
         // here.
         if (!treeView.ImageList.Images.ContainsKey(image.Tag.ToString()))
            treeView.ImageList.Images.Add(image.Tag.ToString(), image);
         // Reads back the stored copy, so a later image with the same tag reuses the first cached
         // icon instead of its own.
         loadImage = treeView.ImageList.Images[image.Tag.ToString()];

         if (loadImage == null)
            return null;

         // The stored image carries no tag of its own here, so the caller's tag is copied on to
         // keep the key with it.
         loadImage.Tag = image.Tag;
         return loadImage;
      }
   }
}
