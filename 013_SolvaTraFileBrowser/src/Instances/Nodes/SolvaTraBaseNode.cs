using System.Windows.Forms;
using System.Drawing;
using SolvaTra.Common.Interfaces;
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

    /// <summary>
    /// Placeholder child shown while a node's folders load; it also gives the node its expand
    /// arrow. Providers replace it with the loaded folders.
    /// </summary>
    public class LoadingNode : SolvaTraBaseNode
    {
        public LoadingNode(TreeView treeView, ISolvaTraServiceProvider serviceProvider)
        {
            Text = "Loading...";
            ImageKey = SelectedImageKey = LoadImage(treeView, serviceProvider.IconsManager.LoadingImage).Tag.ToString();
        }
    }

    /// <summary>One user's group of service nodes; its Name is the account name it groups by.</summary>
    public class UserNode : SolvaTraBaseNode
    {
        public UserNode(string accountName, TreeView treeView, ISolvaTraServiceProvider serviceProvider)
        {
            Name = Text = accountName;
            ImageKey = SelectedImageKey = LoadImage(treeView, serviceProvider.IconsManager.UserImage).Tag.ToString();
        }
    }

    /// <summary>The node of one account's service; its folder tree loads beneath it.</summary>
    public class ServiceNode : SolvaTraBaseNode
    {
        public ServiceNode(string displayName, SolvatraAccount account)
        {
            Name = Text = displayName;
            Account = account;
        }

        public SolvatraAccount Account { get; private set; }

        public override bool IsFoldersTreeContainer
        {
            get { return true; }
        }
    }
}
