/*
 * Provides the parts of a side-bar section. A section holds data sets and panels in two lists. A
 * list data set computes its objects from a file's metadata when it is loaded, and a list panel
 * turns those objects into one control each. The panel reads the data's Items and CurrentMetadata,
 * so Load has to run before SetData for anything but an empty list to show. The panel builds item
 * controls such as ActivityItem by reflection, from an object and a service provider.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Objects.DataSections
{
    /// <summary>One side-bar section of a provider: its data sets and the panels that show them.</summary>
    public class SolvaTraSection
    {
        public SolvaTraSection()
        {
            DataSets = new List<ISolvaTraSectionData>();
            Panels = new List<ISolvaTraSectionPanel>();
        }

        public List<ISolvaTraSectionData> DataSets { get; private set; }
        public List<ISolvaTraSectionPanel> Panels { get; private set; }

        public void AddDataSet(ISolvaTraSectionData data) { DataSets.Add(data); }
        public void AddSectionPanel(ISolvaTraSectionPanel panel) { Panels.Add(panel); }
    }

    /// <summary>
    /// Section data that is a list of objects, computed from the current file by the provider's
    /// function when the section loads.
    /// </summary>
    public class SolvaTraSectionItemListData : ISolvaTraSectionData
    {
        /// <summary>
        /// Called once per Load with the metadata. It may return null, which Load turns into an
        /// empty array.
        /// </summary>
        private readonly Func<ISolvaTraObject, ISolvaTraObject[]> getItems;

        public SolvaTraSectionItemListData(Func<ISolvaTraObject, ISolvaTraObject[]> getItems)
        {
            this.getItems = getItems;
            // Starts empty, so a panel filled before any Load shows nothing instead of failing on
            // null.
            Items = new ISolvaTraObject[0];
        }

        public string Label { get; set; }

        /// <summary>
        /// Title and Label are one value, so setting either changes both.
        /// </summary>
        public string Title
        {
            get { return Label; }
            set { Label = value; }
        }

        public SolvaTraFileMetadata CurrentMetadata { get; private set; }

        public ISolvaTraObject[] Items { get; private set; }

        public void Load(SolvaTraFileMetadata metadata)
        {
            CurrentMetadata = metadata;
            Items = getItems(metadata) ?? new ISolvaTraObject[0];
        }
    }

    /// <summary>
    /// A panel listing objects, one item control each (the item type is built with the object and
    /// the provider); a click on an item hands its object to the panel's action.
    /// </summary>
    public class ItemListPanel : UserControl, ISolvaTraSectionPanel
    {
        private readonly Action<ISolvaTraObject> itemClickedAction;
        /// <summary>
        /// Must name a Control type with a public constructor taking an object and a service
        /// provider, as ActivityItem has. Otherwise Activator.CreateInstance throws while the panel
        /// fills.
        /// </summary>
        private readonly Type itemType;
        /// <summary>
        /// A negative value means no limit on the controls created. For maxShownItems, a negative
        /// value means every created control is visible.
        /// </summary>
        private readonly int maxItems;
        private readonly int maxShownItems;
        private readonly string emptyString;

        public ItemListPanel(Action<ISolvaTraObject> itemClickedAction, Type itemType)
            : this(itemClickedAction, itemType, -1) { }

        public ItemListPanel(Action<ISolvaTraObject> itemClickedAction, Type itemType, int maxItems)
            : this(itemClickedAction, itemType, maxItems, -1) { }

        public ItemListPanel(Action<ISolvaTraObject> itemClickedAction, Type itemType, int maxItems, int maxShownItems)
            : this(itemClickedAction, itemType, maxItems, maxShownItems, string.Empty) { }

        public ItemListPanel(Action<ISolvaTraObject> itemClickedAction, Type itemType, int maxItems, int maxShownItems, string emptyString)
        {
            this.itemClickedAction = itemClickedAction;
            this.itemType = itemType;
            this.maxItems = maxItems;
            this.maxShownItems = maxShownItems;
            this.emptyString = emptyString;
            AutoScroll = true;
        }

        public Image GroupIcon { get; set; }

        public UserControl Control { get { return this; } }

        public bool SetData(ISolvaTraSectionData sectionData, ISolvaTraServiceProvider solvaTraServiceProvider)
        {
            var list = sectionData as SolvaTraSectionItemListData;
            // Data of any other type, or null, shows as an empty list. Null data also passes null
            // metadata.
            return SetData(list == null ? new ISolvaTraObject[0] : list.Items, sectionData == null ? null : sectionData.CurrentMetadata, solvaTraServiceProvider);
        }

        /// <summary>Fills the panel; false when there is nothing to show.</summary>
        protected virtual bool SetData(ISolvaTraObject[] objects, SolvaTraFileMetadata fileMetadata, ISolvaTraServiceProvider serviceProvider)
        {
            Controls.Clear();
            // Example: five objects with maxItems 4 and maxShownItems 2 create four controls. The
            // first two are visible, at top 0 and at the first one's height. The last two are
            // hidden and do not advance top.
            IEnumerable<ISolvaTraObject> shown = maxItems < 0 ? objects : objects.Take(maxItems);
            int top = 0, count = 0;
            foreach (ISolvaTraObject obj in shown)
            {
                var item = (Control)Activator.CreateInstance(itemType, obj, serviceProvider);
                // Copied into a loop-local so that each click handler keeps its own object rather
                // than a shared loop variable.
                ISolvaTraObject clicked = obj;
                item.Click += (s, e) => { if (itemClickedAction != null) itemClickedAction(clicked); };
                item.Top = top;
                item.Width = ClientSize.Width;
                item.Visible = maxShownItems < 0 || count < maxShownItems;
                top += item.Visible ? item.Height : 0;
                Controls.Add(item);
                count++;
            }
            // The label is added only when a text was given. The method still returns false,
            // because count stays zero.
            if (count == 0 && !string.IsNullOrEmpty(emptyString))
                Controls.Add(new Label { Text = emptyString, AutoSize = true });
            return count > 0;
        }
    }

    /// <summary>One line of a recent-changes list: what happened to which item, by whom and when.</summary>
    public class ActivityItem : UserControl
    {
        public ActivityItem(ISolvaTraObject obj, ISolvaTraServiceProvider serviceProvider)
        {
            // Throws InvalidCastException if the panel passes any object that is not a
            // SolvaTraActivity.
            var activity = (SolvaTraActivity)obj;
            Height = 20;
            // Uses the user id when no display name is set and shows the activity type in lower
            // case. The format {3:g} gives the short date and time of the current culture.
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                AutoEllipsis = true,
                Text = string.Format("{0} {1} - {2} ({3:g})", activity.itemId, activity.activityType.ToString().ToLower(), activity.updatedByName ?? activity.updatedBy, activity.date)
            });
        }
    }
}
