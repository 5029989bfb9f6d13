/*
 * Provides a comment box for the file in CurrentFile, with a grey placeholder prompt, a pin
 * checkbox and a Submit button. The focus, mouse-down and leave handlers swap the prompt in and
 * out, and TextChanged keeps Submit enabled only for real text. Submit or Ctrl+Enter sends the
 * encoded text through the file's VelnoDor provider on a background call. When the call finishes,
 * OnCommentAdded is raised on the UI thread with the returned comments and the empty prompt comes
 * back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
	public class VelnoDorAddCommentPanel:AbstractAddCommentControl
	{
		private Action<SolvaTraComment[]> _onCommentAdded;
		/// <summary>
		/// Set by KeyDown when Ctrl+Enter arrives, so that the KeyPress that follows is marked
		/// handled and no line break reaches the text box.
		/// </summary>
		private bool _isCtrlPressed;
		private IContainer _components;		

		private DevExpress.XtraEditors.PanelControl panelControl1;
		private DevExpress.XtraEditors.CheckEdit cbPin;
		private DevExpress.XtraEditors.SimpleButton btnSubmit;
		private System.Windows.Forms.TextBox txtComment;
		
		/// <summary>
		/// The controls compare the text against this prompt to tell it apart from user input, so a
		/// comment typed as exactly this text is treated as empty.
		/// </summary>
		private const string Message = "Type your comment here...";
		public event Action<SolvaTraComment[]> OnCommentAdded
		{
			add { _onCommentAdded = (Action<SolvaTraComment[]>)Delegate.Combine(_onCommentAdded, value); }
			remove { _onCommentAdded = (Action<SolvaTraComment[]>)Delegate.Remove(_onCommentAdded, value); }
		}


		public VelnoDorAddCommentPanel()
		{
			InitializeComponent();
			txtComment.Text = Message;
			txtComment.ForeColor = Color.Gray;
		}

		public override void Activate()
		{
			txtComment.Focus();
		}

		private void SetTxtCommentText(object sender, EventArgs e)
		{
			RemoveMassageFromTextBox();
		}

		private void TxtCommentMouseDownHandler(object sender, MouseEventArgs e)
		{
			RemoveMassageFromTextBox();
		}

		/// <summary>
		/// Clears the text only while the prompt is still showing, so entering or clicking a box
		/// that holds real text leaves that text alone.
		/// </summary>
		private void RemoveMassageFromTextBox()
		{
			if (txtComment.Text == Message)
			{
				txtComment.Text = string.Empty;
				txtComment.ForeColor = Color.Black;
			}
		}

		private void TxtCommentOnLeave(object sender, EventArgs e)
		{
			if (txtComment.Text.Trim() == string.Empty)
			{
				txtComment.Text = Message;
				txtComment.ForeColor = Color.Gray;
			}
		}		

		private void btnSubmit_Click(object sender, EventArgs e)
		{
			SendComment();
		}

		private void SendComment()
		{
			ArgChecker.AssertArgNotNull(CurrentFile, "CurrentFile");
			// The controls stay disabled until the finally block re-enables them, so a second
			// submit cannot start while one is running.
			txtComment.Enabled = btnSubmit.Enabled = cbPin.Enabled = false;
			// The text is HTML-encoded and then each newline becomes <br />; for example "a<b", a
			// newline and "c" is sent as "a&lt;b<br />c".
			Func<SolvaTraComment[]> addComment = () =>
																						{
																							var provider = (VelnoDorServiceProvider)CurrentFile.Provider;
																							return provider.AddComment(CurrentFile, HttpUtility.HtmlEncode(txtComment.Text).Replace(Environment.NewLine, "<br />"), cbPin.Checked);
																						};
			// Runs addComment on a thread-pool thread; EndInvoke in the callback returns the
			// comments or rethrows any exception from AddComment, which the catch reports and
			// logs.
			addComment.BeginInvoke(result =>
																		{
																			try
																			{
																				var comment = addComment.EndInvoke(result);
																				CommonUtilities.InvokeAction(this, () =>
																				{
																					if (_onCommentAdded != null)
																					{
																						_onCommentAdded(comment);
																					}
																				});																				
																			}
																			catch (Exception ex)
																			{
																				MessageBoxHandler.ShowError("Error adding comment{0}{1}", Environment.NewLine, ex.Message);
																				LoggerManager.Logger.Error("Error adding comment", ex); 
																			}
																			finally
																			{
																				// Putting the prompt back fires TextChanged, which
																				// disables Submit again right after this block
																				// enables it.
																				CommonUtilities.InvokeAction(this, () =>
																					{
																						txtComment.Enabled = btnSubmit.Enabled = cbPin.Enabled = true;
																						txtComment.Text = Message;
																						txtComment.ForeColor = Color.Gray;
																					});																
																			}
																		}, null);
		}

		private void txtComment_TextChanged(object sender, EventArgs e)
		{
			btnSubmit.Enabled = txtComment.Text.Length > 0 && txtComment.Text != Message;
		}

		private void txtComment_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+Enter submits instead of adding a new line, but only while Submit is enabled,
			// so an empty box or the prompt is never sent.
			if (e.Control && e.KeyCode == Keys.Return)
			{
				_isCtrlPressed = true;
				e.SuppressKeyPress = true;
				if (btnSubmit.Enabled)
					SendComment();
			}
			else
				_isCtrlPressed = false;
		}

		private void txtComment_KeyPress(object sender, KeyPressEventArgs e)
		{
			e.Handled = _isCtrlPressed;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
			this.cbPin = new DevExpress.XtraEditors.CheckEdit();
			this.btnSubmit = new DevExpress.XtraEditors.SimpleButton();
			this.txtComment = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
			this.panelControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbPin.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// panelControl1
			// 
			this.panelControl1.Controls.Add(this.cbPin);
			this.panelControl1.Controls.Add(this.btnSubmit);
			this.panelControl1.Controls.Add(this.txtComment);
			this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelControl1.Location = new System.Drawing.Point(0, 0);
			this.panelControl1.Name = "panelControl1";
			this.panelControl1.Size = new System.Drawing.Size(340, 93);
			this.panelControl1.TabIndex = 5;
			this.panelControl1.VisibleChanged += new System.EventHandler(this.panelControl1_VisibleChanged);
			// 
			// cbPin
			// 
			this.cbPin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cbPin.Location = new System.Drawing.Point(100, 68);
			this.cbPin.Name = "cbPin";
			this.cbPin.Properties.AutoWidth = true;
			this.cbPin.Properties.Caption = "Pin to pod";
			this.cbPin.Size = new System.Drawing.Size(52, 19);
			this.cbPin.TabIndex = 7;
			// 
			// btnSubmit
			// 
			this.btnSubmit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSubmit.Enabled = false;
			this.btnSubmit.Location = new System.Drawing.Point(221, 67);
			this.btnSubmit.Name = "btnSubmit";
			this.btnSubmit.Size = new System.Drawing.Size(117, 22);
			this.btnSubmit.TabIndex = 6;
			this.btnSubmit.Text = "Submit";
			this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
			// 
			// txtComment
			// 
			this.txtComment.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtComment.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtComment.ForeColor = System.Drawing.Color.LightGray;
			this.txtComment.Location = new System.Drawing.Point(2, 2);
			this.txtComment.Multiline = true;
			this.txtComment.Name = "txtComment";
			this.txtComment.Size = new System.Drawing.Size(336, 62);
			this.txtComment.TabIndex = 5;
			this.txtComment.Text = "Type your comment here...";
			this.txtComment.TextChanged += new System.EventHandler(this.txtComment_TextChanged);
			this.txtComment.Enter += new System.EventHandler(this.SetTxtCommentText);
			this.txtComment.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtComment_KeyDown);
			this.txtComment.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtComment_KeyPress);
			this.txtComment.Leave += new System.EventHandler(this.TxtCommentOnLeave);
			this.txtComment.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TxtCommentMouseDownHandler);
			// 
			// VelnoDorAddCommentPanel
			// 
			this.Appearance.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Appearance.Options.UseFont = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.panelControl1);
			this.Name = "VelnoDorAddCommentPanel";
			this.Size = new System.Drawing.Size(340, 93);
			((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
			this.panelControl1.ResumeLayout(false);
			this.panelControl1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbPin.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void panelControl1_VisibleChanged(object sender, EventArgs e)
		{
			// Places the auto-width checkbox 5 pixels left of Submit; for example, Submit at 221
			// with a checkbox width of 52 gives a left of 164.
			cbPin.Left = btnSubmit.Left - cbPin.Width - 5;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _components != null)
			{
				_components.Dispose();
			}
			base.Dispose(disposing);
		}

	}
}
