namespace SolvaTra.FileBrowser.Base
{
   using System.Drawing;
   using System.Windows.Forms;

   using SolvaTra.Common.Interfaces;
   using SolvaTra.Common.Objects;
   using SolvaTra.FileBrowser.Controls;
   using SolvaTra.FileBrowser.Instances.Nodes;
   using SolvaTra.Common.Utilities;
   using System.Collections.Generic;
   using SolvaTra.FileBrowser.Interfaces;

   /// <summary>
   /// Represents an SolvaTra folder or account in the tree view.
   /// </summary>
   public abstract class SolvaTraNode : TreeNode, ISolvaTraNode
   {
      private SolvaTraFolder folder;
      private IToolbar toolbar;
      private SolvatraAccount account;
      private ISolvaTraFileBrowser parentFileBrowser;
      private TreeView parentTreeView;
      private Image nodeImage;

      #region Abstract members

      /// <summary>
      /// Gets or sets a value indicating whether this node can be dragged.
      /// </summary>
      public abstract bool CanDrag { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether items can be dropped on this node.
      /// </summary>
      public abstract bool CanDrop { get; set; }

      /// <summary>
      /// Gets a value indicating whether this node is a premium folder.
      /// </summary>
      public virtual bool IsPremiumFolder { get { return false; } }

      /// <summary>
      /// Determines whether the given item can be dropped on this node.
      /// </summary>
      public virtual bool CanDropObject(object droppedItem) { return CanDrop; }

      /// <summary>
      /// Expands the node.
      /// </summary>
      public abstract void ExpandNode();

      /// <summary>
      /// Gets a value indicating whether this node contains files.
      /// </summary>
      public abstract bool IsFileContainer { get; }

      /// <summary>
      /// Loads the files of this node.
      /// </summary>
      public abstract List<SolvaTraFileMetadata> LoadFiles();

      /// <summary>
      /// Shows the context menu of this node.
      /// </summary>
      public abstract void ShowContextMenu(Control control, Point location);

      /// <summary>
      /// Called when the node is selected.
      /// </summary>
      public abstract void Selected();

      #endregion

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="SolvaTraNode"/> class.
      /// </summary>
      protected SolvaTraNode()
      {
      }

      /// <summary>
      /// A node of the given tree, before it is added to it (its images go to the tree's list).
      /// </summary>
      protected SolvaTraNode(TreeView parentTreeView)
      {
         this.parentTreeView = parentTreeView;
      }

      /// <summary>
      /// Only account and parentFileBrowser are checked; folder and toolbar may be null, as for
      /// account-level nodes.
      /// </summary>
      protected SolvaTraNode(SolvaTraFolder folder, IToolbar toolbar, SolvatraAccount account, ISolvaTraFileBrowser parentFileBrowser)
      {
         ArgChecker.AssertArgNotNull(account, "account");
         // The name reported on failure differs from the parameter name, so error messages show
         // "solvaTraFileBrowser".
         ArgChecker.AssertArgNotNull(parentFileBrowser, "solvaTraFileBrowser");

         // Assigns through the properties, so a subclass sees the same values whether it reads
         // fields or properties.
         this.Folder = folder;
         this.Toolbar = toolbar;
         this.Account = account;
         this.ParentFileBrowser = parentFileBrowser;
      }

      #endregion

      #region Properties

      /// <summary>
      /// Gets or sets the SolvaTraFolder decendent.
      /// </summary>
      /// <value>The folder.</value>
      public virtual SolvaTraFolder Folder
      {
         get { return this.folder; }
         protected set { this.folder = value; }
      }

      /// <summary>
      /// The provider of the node's folders (nodes made for a tree rather than an account).
      /// </summary>
      public ISolvaTraServiceProvider ServiceProvider { get; set; }

      /// <summary>
      /// The workspace or folder the node stands for.
      /// </summary>
      public virtual ISolvaTraNodeObject AssociatedObject
      {
         get { return this.Folder; }
      }

      /// <summary>
      /// The node's icon: kept in the tree's image list under the image's Tag.
      /// </summary>
      public Image NodeImage
      {
         get { return this.nodeImage; }
         set
         {
            this.nodeImage = value;
            string key = value.Tag.ToString();
            ImageList images = this.parentTreeView.ImageList ?? (this.parentTreeView.ImageList = new ImageList());
            if (!images.Images.ContainsKey(key))
               images.Images.Add(key, value);
            this.ImageKey = this.SelectedImageKey = key;
         }
      }

      /// <summary>
      /// Gets or sets the toolbar.
      /// </summary>
      /// <value>The toolbar.</value>
      public IToolbar Toolbar
      {
         get { return this.toolbar; }
         set { this.toolbar = value; }
      }

      /// <summary>
      /// Gets or sets the account.
      /// </summary>
      /// <value>The account.</value>
      public SolvatraAccount Account
      {
         // A node made for a tree (VelnoDor's) has the account of the node it hangs under.
         get
         {
            var serviceNode = this.Parent as SolvaTra.FileBrowser.Instances.Nodes.ServiceNode;
            return this.account ?? (serviceNode != null ? serviceNode.Account : this.Parent is SolvaTraNode ? ((SolvaTraNode)this.Parent).Account : null);
         }
         set { this.account = value; }
      }

      /// <summary>
      /// Gets or sets the parent file browser.
      /// </summary>
      /// <value>The parent file browser.</value>
      public ISolvaTraFileBrowser ParentFileBrowser
      {
         get { return this.parentFileBrowser; }
         set { this.parentFileBrowser = value; }
      }

      /// <summary>
      /// Is this node's container actually a container for the file brown RHS
      /// </summary>
      /// <noninheritancedoc />
      public virtual bool IsFoldersTreeContainer
      {
         get
         {
            return false;
         }
      }

      // A folder that holds files takes uploads (the browser enables its save box for it).
      public virtual bool CanUploadFiles
      {
         get { return this.IsFileContainer; }
      }

      // The topmost node of this folder tree (climbs through folder nodes only).
      public virtual TreeNode GetTopParentTree()
      {
         TreeNode node = this;
         while (node.Parent is SolvaTraNode)
         {
            node = node.Parent;
         }

         return node;
      }

      #endregion
   }
}
