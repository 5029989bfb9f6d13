/*
 * Shows a VelnoDor file in the browser list, with a tooltip that lists its dates, account and
 * service. It replaces the inherited context menu with pin and unpin entries, followed by a
 * separator and whichever of the base rename, delete and keep-in-cache items exist. The menu is
 * built on first access, and its pin state comes from the IsPinned attribute. After that, the pin
 * state is kept locally as the user clicks, and each click raises OnAddToFavorites or
 * OnRemoveFromFavorites to make the actual change.
 */
using System;
using System.Text;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces.FileBrowser;
using SolvaTra.Common.Objects;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
	public class VelnoDorFileListItem : SolvaTraFileListItem
	{
		private MenuItem pinToFavoite;
		private MenuItem unpinFromFavorites;
		private Action<SolvaTraFileMetadata> _onAddToFavorites;
		private Action<SolvaTraFileMetadata> _onRemoveFromFavorites;

		protected override ContextMenu ContextMenu
		{
			get
			{
				// The menu is built once and cached in _contextMenu; the base menu object is
				// reused but emptied, so only the items added here appear.
				if (_contextMenu == null)
				{
					_contextMenu = base.ContextMenu;
					_contextMenu.MenuItems.Clear();

					pinToFavoite = new MenuItem("Pin to favorites");
					pinToFavoite.Click += OnPinToFavoriteClickedHandler;
					_contextMenu.MenuItems.Add(pinToFavoite);

					unpinFromFavorites = new MenuItem("Unpin from favorites");
					unpinFromFavorites.Click += OnUnpinFromFavoritesClickedHandler;
					_contextMenu.MenuItems.Add(unpinFromFavorites);

					// A missing IsPinned attribute counts as unpinned; a value that is present
					// must parse as true or false in any case, otherwise bool.Parse throws.
					var isPinned = FileMetadata.Attributes.ContainsKey("IsPinned") &&
					               bool.Parse(FileMetadata.Attributes["IsPinned"].ToString());
					SetPinItemStatus(isPinned);

					_contextMenu.MenuItems.Add("-");
					if (_renameItem != null)
					{
						_contextMenu.MenuItems.Add(_renameItem);
					}

					if(_deleteItem != null)
					{
						_contextMenu.MenuItems.Add(_deleteItem);
					}

					if (_alwaysKeepInCacheItem != null)
					{
						_contextMenu.MenuItems.Add(_alwaysKeepInCacheItem);
					}
				}
				return _contextMenu;
			}
		}

		/// <summary>
		/// Exactly one of the two items is visible at a time; the ContextMenu getter must have
		/// created both items before this runs.
		/// </summary>
		private void SetPinItemStatus(bool isPinned)
		{
			pinToFavoite.Visible = !isPinned;
			unpinFromFavorites.Visible = isPinned;
		}

		public event Action<SolvaTraFileMetadata> OnAddToFavorites
		{
			add
			{
				_onAddToFavorites = (Action<SolvaTraFileMetadata>)Delegate.Combine(_onAddToFavorites, value);
			}
			remove
			{
				_onAddToFavorites = (Action<SolvaTraFileMetadata>)Delegate.Remove(_onAddToFavorites, value);
			}
		}

		public event Action<SolvaTraFileMetadata> OnRemoveFromFavorites
		{
			add
			{
				_onRemoveFromFavorites =
					(Action<SolvaTraFileMetadata>) Delegate.Combine(_onRemoveFromFavorites, value);
			}
			remove
			{
				_onRemoveFromFavorites =
					(Action<SolvaTraFileMetadata>) Delegate.Remove(_onRemoveFromFavorites, value);
			}
		}

		public VelnoDorFileListItem(SolvaTraFileMetadata fileMetadata)
			: base(fileMetadata)
		{
			var toolTipTextBuilder = new StringBuilder();
			// CreatedDate and UpdateDate are read without a key check, unlike IsPinned in the
			// menu.
			toolTipTextBuilder.AppendFormat("Create date: {0}",fileMetadata.Attributes["CreatedDate"]).AppendLine();
      toolTipTextBuilder.AppendFormat("Last modified date: {0}", fileMetadata.Attributes["UpdateDate"]).AppendLine();
			toolTipTextBuilder.AppendFormat("Account: {0}", fileMetadata.Provider.AccountName).AppendLine();
			toolTipTextBuilder.AppendFormat("Service: {0}", fileMetadata.Provider.DisplayName);
			ToolTipText = toolTipTextBuilder.ToString();
      this.CanDeleteFile = true;
		}

		private void OnPinToFavoriteClickedHandler(object sender, EventArgs e)
		{
			if (_onAddToFavorites != null)
			{
				_onAddToFavorites(FileMetadata);
			}
			// The visibility flips after the event is raised even when nothing is subscribed, so
			// the menu shows what was requested rather than a confirmed result.
			SetPinItemStatus(true);
		}

		private void OnUnpinFromFavoritesClickedHandler(object sender, EventArgs e)
		{
			if (_onRemoveFromFavorites != null)
			{
				_onRemoveFromFavorites(FileMetadata);
			}
			SetPinItemStatus(false);
		}
	}
}
