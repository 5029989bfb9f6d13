/*
 * Creates an Excel task pane whose only child is an info bar filling the pane, and attaches a
 * before-show handler during construction.
 */
namespace IxriVia.TaskPanes
{
	#region Using Directives

	using System.Drawing;
	using System.Windows.Forms;

	using AddinExpress.Extensions;
	using AddinExpress.XL;

	#endregion Using Directives

	public partial class ExcelProviderInfoTaskPane : ADXExcelTaskPane
	{
		private MeldeDex.ServiceInfoBar serviceInfoBar;
		private readonly System.ComponentModel.IContainer components = null;
		private bool eventsAttached;

		public ExcelProviderInfoTaskPane()
		{
			// Builds the info bar and subscribes the before-show handler, so both exist before the
			// pane is first displayed.
			this.InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.serviceInfoBar = new MeldeDex.ServiceInfoBar();
			this.SuspendLayout();
			this.serviceInfoBar.Dock = DockStyle.Fill;
			this.serviceInfoBar.Location = new Point(0, 0);
			this.serviceInfoBar.Name = PPQtOWZU2GEGiEwE7aa.Mp3jHkZa4g0Q5WvjmKW.BnBZC9tBa(93912);
			this.serviceInfoBar.Size = new Size(300, 300);
			this.serviceInfoBar.TabIndex = 0;
			this.serviceInfoBar.TitleBackColor = Color.FromArgb(192, 255, 192);
			this.serviceInfoBar.TitleFont = new Font(PPQtOWZU2GEGiEwE7aa.Mp3jHkZa4g0Q5WvjmKW.BnBZC9tBa(93946), 10f);
			this.serviceInfoBar.TitleFontColor = Color.Black;
			this.AutoScaleBaseSize = new Size(5, 13);
			this.ClientSize = new Size(300, 300);
			this.Controls.Add(this.serviceInfoBar);
			this.Name = PPQtOWZU2GEGiEwE7aa.Mp3jHkZa4g0Q5WvjmKW.BnBZC9tBa(93962);
			this.Text = PPQtOWZU2GEGiEwE7aa.Mp3jHkZa4g0Q5WvjmKW.BnBZC9tBa(94016);
			this.ADXBeforeTaskPaneShow += new ADXBeforeTaskPaneShowEventHandler(this.ExcelProviderInfo_ADXBeforeTaskPaneShow);
			this.ResumeLayout(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			// The base class runs its own disposal whether or not disposing is true.
			base.Dispose(disposing);
		}
	}
}
