/*
 * Draws the account list inside a ScrollableVerticalControl, one AccountItem row per account in
 * the model, all rows sharing a single context menu of account actions. UpdateData disposes the
 * old rows, builds new ones from the model and requests a layout. Layout stacks the rows at a
 * fixed scaled height with 1-pixel gaps and reports the total height to the parent as its scroll
 * height; with no rows it shows a hint label above a downward arrow instead. When the menu opens
 * or an item is clicked, its Tag must hold a Tuple<AccountModel, AccountItem>. Opening the menu
 * keeps that row highlighted until the menu closes, and mouse hover highlights rows as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Misc;
using CommonUI.Properties;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.CredentialManagement.Model;

namespace SolvaTra.CredentialManagement.View
{
  internal sealed class AccountsItemsList : LightContainer
  {
    /// <summary>
    /// Static, so the scaled row height is computed once when the type is initialized.
    /// </summary>
    private static readonly int _itemHeight = HiDpiUtils.ScaleValue(38);

    /// <summary>
    /// Row under the mouse; Paint gives it priority over _actionItem.
    /// </summary>
    private LightComponent _hoveredItem;
    /// <summary>
    /// Row whose action menu is currently open, kept highlighted until the menu closes.
    /// </summary>
    private LightComponent _actionItem;
    private readonly LightImage _addAccountArrow;
    private readonly LightLabel _noAccountsLabel;

    private readonly List<AccountItem> _accountsList = new List<AccountItem>();
    private readonly ContextMenuStrip _actionsMenu;

    public AccountsItemsList(ScrollableVerticalControl parent)
      : base(parent)
    {
      _addAccountArrow = new LightImage(CachedResources.BottomArrow);
      AddChildControl(_addAccountArrow);

      _noAccountsLabel = new LightLabel(GStrings.AccountsForm_NoAccounts, RenderUtils.Segoe11, Color.Gray, false);
      AddChildControl(_noAccountsLabel);

      _actionsMenu = new ContextMenuStrip();
      // Each entry's Tag carries its AccountAction, which OnActionClicked casts back; the array
      // order is the menu order.
      var actions = new ToolStripItem[]
                      {
                        new ToolStripMenuItem(GetTextForAction(AccountAction.SetAsDefault)) { Tag = AccountAction.SetAsDefault }
                        , new ToolStripMenuItem(GetTextForAction(AccountAction.Edit)) { Tag = AccountAction.Edit }
                        , new ToolStripMenuItem(GetTextForAction(AccountAction.Enable)) { Tag = AccountAction.Enable }
                        , new ToolStripMenuItem(GetTextForAction(AccountAction.Disable)) { Tag = AccountAction.Disable }
                        , new ToolStripMenuItem(GetTextForAction(AccountAction.TakeTheTour)) { Tag = AccountAction.TakeTheTour }
                        , new ToolStripMenuItem(GetTextForAction(AccountAction.ExportTasks)) { Tag = AccountAction.ExportTasks }
                        , new ToolStripMenuItem(GetTextForAction(AccountAction.Remove)) { Tag = AccountAction.Remove }
                        , new ToolStripMenuItem(GetTextForAction(AccountAction.Logout)) { Tag = AccountAction.Logout }
                      };


      _actionsMenu.Items.AddRange(actions);
      _actionsMenu.Opened += OnMenuOpened;
      _actionsMenu.Closed += OnMenuClosed;
      _actionsMenu.ItemClicked += OnActionClicked;
    }

    /// <summary>
    /// Rebuilds all rows from scratch on each call; a model with no accounts leaves the list empty
    /// and shows the hint label and arrow.
    /// </summary>
    public void UpdateData(AccountsModel model)
    {
      ClearAccounts();

      //add new accounts
      foreach (AccountModel accountModel in model.Accounts)
      {
        var accountItem = new AccountItem(accountModel, _actionsMenu);
        _accountsList.Add(accountItem);
        AddChildControl(accountItem);
      }

      _noAccountsLabel.Visible = _addAccountArrow.Visible = !_accountsList.Any();

      InvalidateLayout(true, false);
    }
    /// <summary>
    /// Disposes every current row and then empties the list, so Layout and Paint no longer see the
    /// old rows.
    /// </summary>
    private void ClearAccounts()
    {
      foreach (AccountItem item in _accountsList)
      {
        item.SafeDispose();
      }
      _accountsList.Clear();

    }


    /// <summary>
    /// The account comes from the tuple in the menu's Tag and the action from the clicked entry's
    /// Tag; both go to AccountsController.ExecuteCommand.
    /// </summary>
    private void OnActionClicked(object sender, ToolStripItemClickedEventArgs e)
    {
      var pair = (Tuple<AccountModel, AccountItem>)_actionsMenu.Tag;

      var value = (AccountAction)e.ClickedItem.Tag;

      AccountsController.ExecuteCommand(pair.Item1, value);
    }


    /// <summary>
    /// Dropping the action row and repainting removes the highlight that was kept while the menu
    /// was open.
    /// </summary>
    private void OnMenuClosed(object sender, ToolStripDropDownClosedEventArgs e)
    {
      _actionItem = null;
      InvalidateUi();
    }

    private void OnMenuOpened(object sender, EventArgs e)
    {
      var pair = (Tuple<AccountModel, AccountItem>)_actionsMenu.Tag;
      _actionItem = pair.Item2;
      InvalidateUi();
    }

    /// <summary>
    /// Throws for an action that has no text mapping here.
    /// </summary>
    private string GetTextForAction(AccountAction action)
    {
      switch (action)
      {
        case AccountAction.SetAsDefault:
          return GStrings.G_AccountsForm_AccountItemControl_SetAsDefault;

        case AccountAction.Edit:
          return GStrings.G_AccountsForm_AccountItemControl_Edit;

        case AccountAction.Enable:
          return GStrings.G_AccountsForm_AccountItemControl_Enable;

        case AccountAction.Disable:
          return GStrings.G_AccountsForm_AccountItemControl_Disable;

        case AccountAction.Remove:
          return GStrings.G_AccountsForm_AccountItemControl_Remove;

        case AccountAction.ExportTasks:
          return GStrings.G_AccountsForm_AccountItemControl_ExportTasks;

        case AccountAction.TakeTheTour:
          return GStrings.G_AccountsForm_AccountItemControl_TakeTour;
        case AccountAction.Logout:
          return GStrings.LogOut;

        default:
          throw new ArgumentOutOfRangeException("action");
      }
    }

    protected override void Layout()
    {
      // With rows, the height leaves no gap after the last one: three rows at scale 1 give 3 * (38
      // + 1) - 1 = 116. With none, it is one less than the parent's height so the hint fills the
      // view. Either value becomes the parent's scroll height.
      Height = _accountsList.Any() ? _accountsList.Count * (_itemHeight + 1) - 1 : GetParentControl().Height - 1;
      ((ScrollableVerticalControl)_parent).ScrollClientHeight = Height;

      Width = ((ScrollableVerticalControl)_parent).GetWidth();

      if (_accountsList.Any())
      {
        int top = 0;
        foreach (AccountItem accountItem in _accountsList)
        {
          accountItem.Height = _itemHeight;
          accountItem.Top = top;
          top += _itemHeight + 1;

          accountItem.Width = Width;
        }
      }
      else
      {
        // Empty state: the arrow sits near the bottom left, and the label sits above and to the
        // right of it, wrapped to the width that remains.
        _addAccountArrow.Left = HiDpiUtils.ScaleValue(40);
        _addAccountArrow.Top = Height - _addAccountArrow.Height - 10;

        _noAccountsLabel.Left = _addAccountArrow.Right + 10;
        _noAccountsLabel.Top = _addAccountArrow.Top - _noAccountsLabel.Height - 10;
        _noAccountsLabel.MaxWidth = Width - _noAccountsLabel.Left;
        _noAccountsLabel.PerformLayout();
      }

      base.Layout();
    }

    protected override void Paint(Graphics g, Rectangle clipRectangle)
    {
      // At most one row is filled, and the hovered row wins over the row with the open menu.
      LightComponent highlightedItem = _hoveredItem ?? _actionItem;
      if (highlightedItem != null)
      {
        g.FillRectangle(Brushes.WhiteSmoke, highlightedItem.LeftDeep, highlightedItem.TopDeepScroll, highlightedItem.Width, highlightedItem.Height);
      }

      base.Paint(g, clipRectangle);

      // A separator line is drawn at the bottom edge of each row across the full parent width.
      int width = ((ScrollableVerticalControl)_parent).GetWidth();
      foreach (AccountItem accountItem in _accountsList)
      {
        g.DrawLine(Pens.WhiteSmoke, LeftDeep, accountItem.BottomDeepScroll, width + LeftDeep, accountItem.BottomDeepScroll);
      }
    }

    protected override void MouseMove(MouseEventArgs e)
    {
      var toInvalidate = false;

      // Rows are rescanned only when nothing is hovered or the mouse has left the hovered row. The
      // loop keeps the last matching row, and a repaint happens only when the hover state actually
      // changed.
      if (_hoveredItem == null || !_hoveredItem.IsMouseInControl(e.Location))
      {
        if (_hoveredItem != null)
        {
          _hoveredItem = null;
          toInvalidate = true;
        }

        foreach (AccountItem item in _accountsList)
        {
          if (item.IsMouseInControl(e.Location))
          {
            _hoveredItem = item;
            toInvalidate = true;
          }
        }

        if (toInvalidate)
        {
          InvalidateUi();
        }
      }

      base.MouseMove(e);
    }

    /// <summary>
    /// Clears the hover highlight when the mouse leaves, repainting only if a row was highlighted.
    /// </summary>
    protected override void MouseLeave()
    {
      if (_hoveredItem != null)
      {
        _hoveredItem = null;
        InvalidateUi();
      }

      base.MouseLeave();
    }


    /// <summary>
    /// The action menu is a standalone ContextMenuStrip and not a child component, so it is
    /// disposed here explicitly.
    /// </summary>
    protected override void Disposed()
    {
      base.Disposed();
      _actionsMenu.Dispose();
    }
  }
}
