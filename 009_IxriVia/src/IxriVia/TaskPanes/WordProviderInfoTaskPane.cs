/*
 * Hosts one ServiceInfoBar that fills a Word task pane and hands it Word's active document
 * whenever the pane is about to be shown. InitializeComponent, called from the constructor,
 * creates the bar and subscribes the show handler, and GetInfoBar returns that same instance to
 * callers.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Word = Microsoft.Office.Interop.Word;

using MeldeDex;

using AddinExpress.WD;

namespace IxriVia.TaskPanes
{
    public class WordProviderInfoTaskPane : ADXWordTaskPane
    {
        private ServiceInfoBar infoBar;

        public WordProviderInfoTaskPane()
            : base()
        {
            InitializeComponent();
        }

        public ServiceInfoBar GetInfoBar()
        {
            return infoBar;
        }

        #region Events
        private void WordProviderInfoTaskPane_ADXBeforeTaskPaneShow(object sender, ADXBeforeTaskPaneShowEventArgs e)
        {
            var wdApp = (Word.Application)WordAppObj;
            // This runs on each show, so the bar is attached to whichever document is active at
            // that moment.
            infoBar.AttachDocument(wdApp.ActiveDocument);
        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private IContainer components = null;

        private void InitializeComponent()
        {
            this.infoBar = new ServiceInfoBar();
            this.SuspendLayout();

            this.infoBar.BackColor = SystemColors.ActiveCaption;
            this.infoBar.Dock = DockStyle.Fill;
            this.infoBar.Location = new Point(0, 0);
            this.infoBar.Name = "infoBar";
            this.infoBar.Size = new Size(297, 777);
            this.infoBar.TabIndex = 0;
            this.infoBar.TitleBackColor = Color.FromArgb(192, 255, 192);
            this.infoBar.TitleFont = new Font("Verdana", 10f);
            this.infoBar.TitleFontColor = Color.Black;

            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(297, 777);
            this.Controls.Add(this.infoBar);
            this.DoubleBuffered = true;
            this.Font = new Font("Verdana", 8f);
            this.Name = "WordProviderInfoTaskPane";
            this.Text = "WordProviderInfoTaskPane (AutoSave)";
            this.ADXBeforeTaskPaneShow +=
                new ADXBeforeTaskPaneShowEventHandler(
                    this.WordProviderInfoTaskPane_ADXBeforeTaskPaneShow);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
