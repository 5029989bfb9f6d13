/*
 * Hosts AccountsItemsList in a white, scrollable panel with a dark-gray one-pixel border and keeps
 * it in step with the model. The list is filled at construction and refilled on every ModalChanged
 * through CommonUiUtils.InvokeAction with this control. Mouse-wheel events raised on the parent
 * are forwarded to this control's own wheel handling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Config;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.CredentialManagement.Model;

namespace SolvaTra.CredentialManagement.View
{
  internal sealed class AccountsListControl : ScrollableVerticalControl
  {
    private readonly AccountsModel _model;
    private readonly AccountsItemsList _accountsItemsList;

    public AccountsListControl(AccountsModel model)
    {
      DoubleBuffered = true;
      BackColor = Color.White;
      // A one-pixel padding leaves room for the border drawn in OnPaint, and the list is placed
      // inside it.
      Padding = new Padding(1);

      _model = model;
      _model.ModalChanged += OnModalChanged;

      //apply list
      _accountsItemsList = new AccountsItemsList(this);
      _accountsItemsList.Left = Padding.Left;
      _accountsItemsList.Top = Padding.Top;

      _accountsItemsList.UpdateData(model);
    }

    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);

      Parent.MouseWheel += OnParentMouseWheel;
    }

    private void OnParentMouseWheel(object sender, MouseEventArgs args)
    {
      OnMouseWheel(args);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.DarkGray, ButtonBorderStyle.Solid);
    }

    private void OnModalChanged()
    {
      CommonUiUtils.InvokeAction(this, () => _accountsItemsList.UpdateData(_model));
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      if (disposing)
      {
        // Detached so the model stops calling UpdateData on a disposed list.
        _model.ModalChanged -= OnModalChanged;
      }
    }
  }
}
