/*
 * A Button paired with a ContextMenuStrip that behaves as a split button. With two or more
 * available menu entries it draws a vertical divider and a small downward triangle at its right
 * edge, and clicking opens the menu just below the button. With exactly one entry, a click
 * performs that entry directly, and with none a click does nothing extra. Every entry added to the
 * menu gets a VisibleChanged handler that repaints the button, so the arrow appears or disappears
 * as entries change visibility.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using CommonUI;

namespace SolvaTra.CredentialManagement.View
{
  public partial class SplitButton : Button
  {
    /// <summary>
    /// The DefaultValue attributes name the unscaled values, while the constructor assigns their
    /// DPI-scaled versions.
    /// </summary>
    private const int CrossThickDefaultValue = 1;
    [DefaultValue(CrossThickDefaultValue)]
    public int CrossThick { get; set; }

    private const int CrossSizeDefaultValue = 4;
    [DefaultValue(CrossSizeDefaultValue)]
    public int CrossSize { get; set; }

    [Browsable(false)]
    public ContextMenuStrip ButtonContextMenu { get { return _optionsListCtxMnu; } }

    public SplitButton()
      : base()
    {
      InitializeComponent();


      CrossSize = HiDpiUtils.ScaleValue(CrossSizeDefaultValue);
      CrossThick = HiDpiUtils.ScaleValue(CrossThickDefaultValue);

      _optionsListCtxMnu.ItemAdded += ItemAdded;
    }

    private void ItemAdded(object sender, ToolStripItemEventArgs e)
    {
      e.Item.VisibleChanged += ItemOnVisibleChanged;
    }

    private void ItemOnVisibleChanged(object sender, EventArgs eventArgs)
    {
      Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      int thick = CrossThick;
      int size = CrossSize;

      // Draw the arrow if it is necessary
      if (_optionsListCtxMnu != null)
      {
        // If more than one item is avaliable in the Menu,
        // a "dropdown" arrow will appear to the right of the text.
        int visibleItems = _optionsListCtxMnu.Items.Cast<ToolStripItem>().Count(tsi => tsi.Available);

        // The arrow is drawn only when more than one menu entry is available, matching the
        // condition OnClick uses to open the menu.
        if (visibleItems > 1)
        {
          UseCompatibleTextRendering = false;

          // Determine anchor point:
          using (SolidBrush brush = new SolidBrush(ForeColor))
          using (Pen pen = new Pen(ForeColor, thick))
          {
            // With CrossSize 4 on a 117x23 button, the divider runs at x = 117 - 20 = 97 from y =
            // 3 to y = 19. The triangle has triSize 3 and its apex at (105, 14), with a base from
            // (101, 8) to (109, 8).
            Point point = new Point((Width - size * 5), (int)((float)Height / 2f));

            Point points00 = new Point(point.X, point.Y - size * 2);
            Point points02 = new Point(point.X, point.Y + size * 2);

            // Draw arrow:
            e.Graphics.DrawLines(pen, new[] { points00, points02 });

            pen.Width = size * 2;

            int triSize = size / 2 + 1;
            Point points20 = new Point(((Width - size * 3)), (int)((float)Height / 2f));     // |\.
            Point points21 = new Point(points20.X, points20.Y + (int)((triSize * 9) / 9f));  // |_\.

            Point points00_ = new Point(points20.X + (int)(triSize * 1.5), points20.Y - triSize); //  / / .
            Point points10_ = new Point(points20.X - (int)(triSize * 1.5), points20.Y - triSize); //  /_/ .

            // The previous smoothing mode is restored after the fill so that later drawing on the
            // same Graphics is unaffected.
            SmoothingMode pSmoothingMode = e.Graphics.SmoothingMode;
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            e.Graphics.FillPolygon(brush, new[] { points21, points00_, points10_ });
            e.Graphics.SmoothingMode = pSmoothingMode;
          }
        }
        else
        {
          UseCompatibleTextRendering = true;
        }
      }
      else
      {
        UseCompatibleTextRendering = true;
      }
    }

    /// <summary>
    /// The Available count decides the behavior: more than one opens the menu at the button's
    /// bottom-left corner, exactly one performs that entry's click, and zero does nothing beyond
    /// the normal button click.
    /// </summary>
    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);

      if ((_optionsListCtxMnu != null)
        && (_optionsListCtxMnu.Items.Cast<ToolStripItem>().Count(tsi => tsi.Available) > 1))
      {
        _optionsListCtxMnu.Show(this, 0, Height);
      }
      else if ((_optionsListCtxMnu != null)
        && (_optionsListCtxMnu.Items.Cast<ToolStripItem>().Count(tsi => tsi.Available) == 1))
      {
        _optionsListCtxMnu.Items.Cast<ToolStripItem>().First(tsi => tsi.Available).PerformClick();
      }
    }
  }
}
