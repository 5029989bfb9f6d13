#region
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.FileBrowser.Base;
using SolvaTra.FileBrowser.Interfaces;

#endregion

namespace SolvaTra.FileBrowser.Controls
{
    public class FilesListView : UserControl, IFilesView
    {
        /// <summary>
        ///     List view item sorter
        /// </summary>
        private readonly ListViewItemSorter _Sorter;

        /// <summary>
        ///     Designer components container
        /// </summary>
        private IContainer components;

        /// <summary>
        ///     Files list view
        /// </summary>
        private FlickerFreeListView listView;

        /// <summary>
        ///     File name column
        /// </summary>
        private ColumnHeader nameColumnHeader;

        /// <summary>
        ///     Modify date column
        /// </summary>
        private ColumnHeader modifiedColumnHeader;

        /// <summary>
        ///     Wait animation
        /// </summary>
        private LoadingCircle loadingCircle;

        /// <summary>
        ///     Designer image list
        /// </summary>
        private ImageList imageList;

        /// <summary>
        ///     On file selected callback
        /// </summary>
        public event FileSelected OnFileSelected;

        /// <summary>
        ///     On files double click callback
        /// </summary>
        public event FileDoubleClick OnFileDoubleClick;

        /// <summary>
        ///     On files added callback
        /// </summary>
        public event FilesAdded OnFilesAdded;

        /// <summary>
        ///     On deleted event
        /// </summary>
        public event Action<SolvaTraFileMetadata> OnFileDeleted;

        /// <summary>
        ///     Constructor
        /// </summary>
        public FilesListView()
        {
            this._Sorter = new ListViewItemSorter();
            this.InitializeComponent();
            // Replaces the image lists with one empty list shared by the large and small views;
            // icons are added per file in AddItemInternal.
            this.listView.LargeImageList = this.listView.SmallImageList = new ImageList();
            this.listView.ShowItemToolTips = true;
            this.listView.ListViewItemSorter = this._Sorter;
            this.listView.AfterLabelEdit += this.OnAfterLabelEdit;
            this.listView.BeforeLabelEdit += this.OnBeforeLabelEdit;
        }

        /// <summary>
        ///     Start the wait animation
        /// </summary>
        public void StartWaitAnimation()
        {
            this.ToggleWaitAnimation(true);
        }

        /// <summary>
        ///     Stop wait animation
        /// </summary>
        public void StopWaitAnimation()
        {
            this.ToggleWaitAnimation(false);
        }

        /// <summary>
        ///     Get all files
        /// </summary>
        /// <returns></returns>
        public List<SolvaTraFileMetadata> GetFiles()
        {
            var files = new List<SolvaTraFileMetadata>();
            foreach (ListViewItem item in this.listView.Items)
            {
                files.Add(item.Tag as SolvaTraFileMetadata);
            }
            return files;
        }

        /// <summary>
        ///     Set columns
        /// </summary>
        /// <param name="columns"></param>
        public void SetColumns(SolvaTraFileBrowserColumn[] columns)
        {
            // Walks backwards so RemoveAt does not shift the indices of columns not yet visited.
            // Only columns tagged with a SolvaTraFileBrowserColumn are removed; the built-in Name
            // and Date Modified headers have no tag and always stay.
            for (int x = this.listView.Columns.Count - 1; x >= 0; x--)
            {
                var col = this.listView.Columns[x];
                if (col.Tag is SolvaTraFileBrowserColumn)
                {
                    this.listView.Columns.RemoveAt(x);
                }
            }
            foreach (SolvaTraFileBrowserColumn column in columns)
            {
                // Extra columns are always appended after the two fixed ones. AddItemInternal
                // relies on that order when it lines up sub-items with headers.
                ColumnHeader loadedHeader = this.listView.Columns.Add(column.ColumnName);
                loadedHeader.Width = column.DefaultWidth;
                loadedHeader.Tag = column;
            }
        }

        /// <summary>
        ///     Add single item - public version
        /// </summary>
        /// <param name="item"></param>
        /// <param name="account"></param>
        /// <param name="folder"></param>
        public void AddItem(SolvaTraFileMetadata item, SolvatraAccount account, SolvaTraFolder folder)
        {
            if (item != null)
            {
                this.AddItemInternal(item, folder, account);
            }
        }

        /// <summary>
        ///     Remove item from list
        /// </summary>
        /// <param name="item"></param>
        public void RemoveItem(SolvaTraFileMetadata item)
        {
            // Every row is cast to SolvaTraDocumentListItem, so the list must hold only that type.
            // The loop stops at the first match because Remove changes the collection being
            // enumerated, and only one row per UniqueId is expected.
            foreach (SolvaTraDocumentListItem i in this.listView.Items)
            {
                if (i.FileMetadata.UniqueId == item.UniqueId)
                {
                    i.Remove();
                    break;
                }
            }
        }

        /// <summary>
        ///     Clear view
        /// </summary>
        public void Clear()
        {
            // Stops the spinner as well, so clearing during a load does not leave it showing over
            // an empty list.
            this.StopWaitAnimation();
            this.listView.Items.Clear();
        }

        /// <summary>
        ///     Set items - file additional in ListView
        /// </summary>
        /// <param name="filesList">
        ///     Files to be added in the list view
        /// </param>
        /// <param name="parentFolder">Parent folder</param>
        /// <param name="account"></param>
        /// <param name="fileTypes"></param>
        /// <param name="clear">Should clear previous items</param>
        public void SetItems(List<SolvaTraFileMetadata> filesList, SolvaTraFolder parentFolder,
            SolvatraAccount account, List<OfficeFileType> fileTypes, bool clear)
        {
            ArgChecker.AssertArgNotNull(filesList, "filesList");
            ArgChecker.AssertArgNotNull(account, "account");
            ArgChecker.AssertArgNotNull(fileTypes, "fileTypes");
            // Clearing happens before the lock. With clear set to false, new files are merged into
            // the existing rows.
            if (clear)
            {
                this.listView.Items.Clear();
            }
            lock (this.listView)
            {
                foreach (var fileToAdd in filesList)
                {
                    // Files whose type is not in fileTypes are skipped without notice. An empty
                    // fileTypes list therefore adds nothing.
                    if (fileTypes.Contains(fileToAdd.FileType))
                    {
                        // Skips a file whose UniqueId is already listed, so repeated or
                        // overlapping loads do not duplicate rows. Each check scans the whole
                        // list, so cost grows with list size times batch size.
                        if (!this.listView.Items.Cast<SolvaTraDocumentListItem>().Any(item => item.FileMetadata.UniqueId == fileToAdd.UniqueId))
                        {
                            LoggerManager.Logger.Debug("Adding file with id {0}", fileToAdd.UniqueId);
                            this.AddItemInternal(fileToAdd, parentFolder, account);
                        }
                    }
                }
            }
            // Re-sorts once after the whole batch, using the current column and order.
            this.listView.Sort();
            if (this.OnFileSelected != null)
            {
                // Passing null as the file reports that nothing is selected after the list
                // changed.
                this.OnFileSelected(null, account);
            }
            if (this.OnFilesAdded != null)
            {
                this.OnFilesAdded(account);
            }
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes only the designer container, which holds the designer imageList.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Private

        /// <summary>
        ///     Rename
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            bool success = false;
            try
            {
                // e.Item is the index of the edited row. The list is not re-sorted after a rename,
                // so the row keeps its place.
                var item = this.listView.Items[e.Item] as SolvaTraDocumentListItem;
                if (item != null)
                {
                    success = item.RenameItem(e.Label);
                    // The cached DocumentState copy of the name is updated only after the provider
                    // reports success, so the two names stay in step.
                    if (success)
                    {
                        DocumentState state = DocumentState.GetByMetadata(item.FileMetadata);
                        if (state != null)
                        {
                            state.FileMetadata.Name = e.Label;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error(string.Format("Failed to rename the file, exception {0}", ex));
            }
            // Any failure, whether RenameItem returns false or throws, cancels the edit so the
            // label returns to the old name.
            if (!success)
            {
                e.CancelEdit = true;
            }
        }

        /// <summary>
        ///     Test if can rename the item, before starting edit. We want to prevent editing of some items and to disable the edit
        ///     command of
        ///     some providers.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (!CanRename(this.listView.Items[e.Item] as SolvaTraDocumentListItem))
            {
                e.CancelEdit = true;
            }
        }

        private static bool CanRename(SolvaTraDocumentListItem item)
        {
            // Renaming needs both the provider's capability and the item's own permission. Either
            // one can veto it.
            return item != null && item.FileMetadata.Provider.Capabilities.CanRenameFiles && item.CanRenameFile;
        }

        /// <summary>
        ///     Add single item - private version
        /// </summary>
        /// <param name="item"></param>
        /// <param name="folder"></param>
        /// <param name="account"></param>
        private void AddItemInternal(SolvaTraFileMetadata item, SolvaTraFolder folder, SolvatraAccount account)
        {
            ISolvaTraNodesProvider nodesProvider = account.ServiceProvider.UIManager.GetNodesProvider();
            SolvaTraDocumentListItem loadedItem = nodesProvider.GetDocumentListItem(item, folder, account);
            loadedItem.OnFileDeleted += this.OnItemFileDeleted;
            // The date must be the first sub-item, because sub-items fill columns left to right:
            // name (the item text), then Date Modified, then each tagged column in header order.
            loadedItem.SubItems.Add(item.UpdatedTime.ToShortDateString());
            foreach (ColumnHeader h in this.listView.Columns)
            {
                if (h.Tag is SolvaTraFileBrowserColumn)
                {
                    var columnParams = (SolvaTraFileBrowserColumn) h.Tag;
                    // ContentAction runs once per item when it is added. Items already in the list
                    // keep the old values until they are added again, even if SetColumns changes
                    // the columns.
                    loadedItem.SubItems.Add(columnParams.ContentAction.Invoke(item));
                }
            }
            // GetFiles reads the metadata back from Tag, so every added item must carry it here.
            loadedItem.Tag = item;
            ISolvaTraIconsManager iconsManager = account.ServiceProvider.IconsManager;
            // The icon goes into the shared image list created in the constructor, and the
            // returned key selects it for this row.
            loadedItem.ImageKey = iconsManager.AddImageToImageList(item, this.listView.SmallImageList);
            this.listView.Items.Add(loadedItem);
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        ///     On file mouse down
        ///     Clear previous selections
        ///     Special actions for right mouse button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnListViewMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            // Right-click first clears the selection, so the context menu and any later action
            // apply only to the row under the cursor. Right-clicking empty space leaves nothing
            // selected and shows no menu.
            this.listView.SelectedIndices.Clear();
            ListViewItem itemToSelect = this.listView.GetItemAt(e.X, e.Y);
            if (itemToSelect != null)
            {
                this.listView.SelectedIndices.Add(itemToSelect.Index);
                ((SolvaTraDocumentListItem) this.listView.SelectedItems[0]).ShowContextMenu(e.Location);
            }
        }

        /// <summary>
        ///     Set Loading wait horizontal and vertical position
        /// </summary>
        /// <param name="toggle"></param>
        private void ToggleWaitAnimation(bool toggle)
        {
            if (toggle)
            {
                // Centers the spinner using integer division. Example: a 288 high control and a 50
                // high circle give Top = 144 - 25 = 119; a 332 wide control and a 45 wide circle
                // give Left = 166 - 22 = 144, the designer position. The position is fixed when
                // the spinner is shown and does not follow later resizes.
                this.loadingCircle.Top = ((this.Height/2) - (this.loadingCircle.Height/2));
                this.loadingCircle.Left = ((this.Width/2) - (this.loadingCircle.Width/2));
                this.loadingCircle.Visible = true;
            }
            else
            {
                this.loadingCircle.Visible = false;
            }
        }

        /// <summary>
        ///     On item drag - set drag and drop effect
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnItemDrag(object sender, ItemDragEventArgs e)
        {
            // Show the user that a drag operation is happening
            ((ListView) sender).DoDragDrop(this.listView.SelectedItems, DragDropEffects.Move); // Initiates the drag-and-drop operation.
        }

        /// <summary>
        ///     On item selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // This event also fires when a row is deselected. Only selections are reported, so
            // deselection raises no OnFileSelected call here.
            if (e.IsSelected)
            {
                // A second click on the row starts no label edit for a file that can't be renamed:
                // under Mono, cancelling it in BeforeLabelEdit leaves the click with no item.
                this.listView.LabelEdit = CanRename(e.Item as SolvaTraDocumentListItem);
                SolvaTraFileMetadata metadata = ((SolvaTraDocumentListItem) e.Item).FileMetadata;
                SolvatraAccount account = ((SolvaTraDocumentListItem) e.Item).SolvatraAccount;
                if (this.OnFileSelected != null)
                {
                    this.OnFileSelected(metadata, account);
                }
            }
        }

        /// <summary>
        ///     On file mouse double click - open file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnListViewMouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Only the left button opens a file. The file opened is the first selected row, not
            // necessarily the row under the cursor.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            SolvaTraFileMetadata metadata = ((SolvaTraDocumentListItem) this.listView.SelectedItems[0]).FileMetadata;
            SolvatraAccount account = ((SolvaTraDocumentListItem) this.listView.SelectedItems[0]).SolvatraAccount;
            if (this.OnFileDoubleClick != null)
            {
                this.OnFileDoubleClick(metadata, account);
            }
        }

        /// <summary>
        ///     On column header click - sort items
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            // _SortColumn starts at 0, so the first click on the Name header takes this branch
            // with order None and lands on Ascending. Example: None, click Name, Ascending; click
            // again, Descending; click Modified, column 1 Ascending.
            if (this._Sorter.GetSortColumn() == e.Column)
            {
                if (this._Sorter.GetSortOrder() == SortOrder.Ascending)
                {
                    this._Sorter.SetSortOrder(SortOrder.Descending);
                }
                else
                {
                    this._Sorter.SetSortOrder(SortOrder.Ascending);
                }
            }
            else
            {
                this._Sorter.SetSortColumn(e.Column);
                this._Sorter.SetSortOrder(SortOrder.Ascending);
            }
            // Sort() applies the new column or order to the items already in the list; setting the
            // sorter fields alone does not reorder them.
            this.listView.Sort();
        }

        /// <summary>
        ///     Forward the deletion of an item's file
        /// </summary>
        /// <param name="metadata"></param>
        private void OnItemFileDeleted(SolvaTraFileMetadata metadata)
        {
            // Re-raises an item's deletion to this view's subscribers. Each added item is wired to
            // this handler in AddItemInternal.
            if (this.OnFileDeleted != null)
            {
                this.OnFileDeleted(metadata);
            }
        }

        /// <summary>
        ///     Designer layout
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(FilesListView));
            this.listView = new FlickerFreeListView();
            this.nameColumnHeader = new ColumnHeader();
            this.modifiedColumnHeader = new ColumnHeader();
            this.loadingCircle = new LoadingCircle();
            this.imageList = new ImageList(this.components);
            this.SuspendLayout();
            // 
            // listView
            // 
            this.listView.Columns.AddRange(new[] {this.nameColumnHeader, this.modifiedColumnHeader});
            this.listView.Dock = DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.HideSelection = false;
            this.listView.LabelEdit = true;
            this.listView.Location = new Point(0, 0);
            this.listView.Name = "listView";
            this.listView.Size = new Size(332, 288);
            this.listView.TabIndex = 0;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = View.Details;
            this.listView.ColumnClick += this.OnColumnClick;
            this.listView.ItemDrag += this.OnItemDrag;
            this.listView.ItemSelectionChanged += this.OnItemSelectionChanged;
            this.listView.SelectedIndexChanged += this.OnSelectedIndexChanged;
            this.listView.MouseDoubleClick += this.OnListViewMouseDoubleClick;
            this.listView.MouseDown += this.OnListViewMouseDown;
            // 
            // nameColumnHeader
            // 
            this.nameColumnHeader.Text = "Name";
            this.nameColumnHeader.Width = 220;
            // 
            // modifiedColumnHeader
            // 
            this.modifiedColumnHeader.Text = "Date Modified";
            this.modifiedColumnHeader.Width = 91;
            // 
            // loadingCircle
            // 
            this.loadingCircle.Active = true;
            this.loadingCircle.BackColor = SystemColors.Window;
            this.loadingCircle.Color = Color.Green;
            this.loadingCircle.InnerCircleRadius = 5;
            this.loadingCircle.Location = new Point(144, 119);
            this.loadingCircle.Name = "loadingCircle";
            this.loadingCircle.NumberSpoke = 12;
            this.loadingCircle.OuterCircleRadius = 11;
            this.loadingCircle.RotationSpeed = 120;
            this.loadingCircle.Size = new Size(45, 50);
            this.loadingCircle.SpokeThickness = 2;
            this.loadingCircle.StylePreset = LoadingCircle.StylePresets.MacOSX;
            this.loadingCircle.TabIndex = 3;
            this.loadingCircle.Text = "loadingCircle";
            this.loadingCircle.Visible = false;
            // 
            // imageList
            // 
            this.imageList.ImageStream = (ImageListStreamer) resources.GetObject("imageList.ImageStream");
            this.imageList.TransparentColor = Color.Transparent;
            this.imageList.Images.SetKeyName(0, "icon0");
            this.imageList.Images.SetKeyName(1, "icon1");
            this.imageList.Images.SetKeyName(2, "icon2");
            this.imageList.Images.SetKeyName(3, "icon3");
            this.imageList.Images.SetKeyName(4, "icon4");
            this.imageList.Images.SetKeyName(5, "icon5");
            // 
            // FilesListView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.loadingCircle);
            this.Controls.Add(this.listView);
            this.DoubleBuffered = true;
            this.Name = "FilesListView";
            this.Size = new Size(332, 288);
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        ///     Inner list item sorter
        /// </summary>
        private sealed class ListViewItemSorter : IComparer
        {
            #region Enums

            /// <summary>
            ///     Compare files for the list view sort by
            /// </summary>
            private enum FileSortResult
            {
                ///     Compare files by name
                FileName = 0,

                ///     Compare files by modify date
                ModifyDate = 1,
            }

            #endregion

            #region Fields

            /// <summary>
            ///     Column sort type
            /// </summary>
            private int _SortColumn;

            /// <summary>
            ///     Sort order
            /// </summary>
            private SortOrder _SortOrder;

            #endregion

            #region Properties

#pragma warning disable 1591

            /// <summary>
            ///     Get column sort type
            /// </summary>
            /// <returns></returns>
            public int GetSortColumn()
            {
                return this._SortColumn;
            }

            /// <summary>
            ///     Set column sort type
            /// </summary>
            public void SetSortColumn(int col)
            {
                this._SortColumn = col;
            }

            /// <summary>
            ///     Get sort order type
            /// </summary>
            /// <returns></returns>
            public SortOrder GetSortOrder()
            {
                return this._SortOrder;
            }

            public void SetSortOrder(SortOrder order)
            {
                this._SortOrder = order;
            }
#pragma warning restore 1591

            #endregion

            #region IComparer Members

            /// <summary>
            ///     Compare two listview items
            /// </summary>
            /// <param name="x">First listview item</param>
            /// <param name="y">Second listview item</param>
            /// <returns></returns>
            public int Compare(object x, object y)
            {
                // Anything that is not a SolvaTraDocumentListItem compares as equal, so such rows
                // keep their relative order instead of throwing.
                if (x == null || y == null || !(x is SolvaTraDocumentListItem) || !(y is SolvaTraDocumentListItem))
                {
                    return 0;
                }
                var item1 = (SolvaTraDocumentListItem) x;
                var item2 = (SolvaTraDocumentListItem) y;
                // Maps the clicked column index onto FileSortResult, so 0 sorts by name and 1 by
                // modified date. Any extra column (index 2 and up) matches no case and falls
                // through to return 0, so clicking it keeps the current order.
                switch ((FileSortResult) this.GetSortColumn())
                {
                    case FileSortResult.FileName:
                    {
                        switch (this.GetSortOrder())
                        {
                            case SortOrder.Ascending:
                                return item1.FileMetadata.Name.CompareTo(item2.FileMetadata.Name);
                            case SortOrder.Descending:
                                return item2.FileMetadata.Name.CompareTo(item1.FileMetadata.Name);
                            // SortOrder.None is the default for a new sorter, so before the first
                            // header click every comparison returns 0 and the Sort() call in
                            // SetItems leaves insertion order unchanged.
                            case SortOrder.None:
                                return 0;
                        }
                    }
                        break;
                    case FileSortResult.ModifyDate:
                    {
                        switch (this.GetSortOrder())
                        {
                            case SortOrder.Ascending:
                                DateTime d1 = item1.FileMetadata.UpdatedTime;
                                return d1.CompareTo(item2.FileMetadata.UpdatedTime);
                            case SortOrder.Descending:
                                return item2.FileMetadata.UpdatedTime.CompareTo(item1.FileMetadata.UpdatedTime);
                            case SortOrder.None:
                                return 0;
                        }
                    }
                        break;
                }
                return 0;
            }

            #endregion
        }
    }
}
