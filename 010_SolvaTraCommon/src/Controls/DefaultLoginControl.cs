/*
 * A fixed-layout pair of labelled text boxes that reads and writes sign-in details as a
 * NetworkCredential through Credentials.
 */
using System.Net;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Resources;

namespace SolvaTra.Common.Controls
{
    /// <summary>
    /// The plain sign-in fields of a storage account: user name (an e-mail unless the provider
    /// names it otherwise) and password.
    /// </summary>
    public class DefaultLoginControl : UserControl, ILoginControl
    {
        private readonly TextBox userName = new TextBox { Left = 90, Top = 8, Width = 200 };
        private readonly TextBox password = new TextBox { Left = 90, Top = 36, Width = 200, UseSystemPasswordChar = true };

        public DefaultLoginControl(string userNameLabel = null)
        {
            Size = new System.Drawing.Size(300, 64);
            // A null label falls back to the e-mail prompt resource. Each label sits 3 pixels
            // below its box's top so the text lines up.
            Controls.Add(new Label { Text = userNameLabel ?? GalriTo.Instance.GetStringResource("DefaultCredentialsControl_DefaultCredentialsControl_UserEmail"), Left = 4, Top = 11, AutoSize = true });
            Controls.Add(new Label { Text = GalriTo.Instance.GetStringResource("Common_Password_Prompt"), Left = 4, Top = 39, AutoSize = true });
            Controls.Add(userName);
            Controls.Add(password);
        }

        public NetworkCredential Credentials
        {
            // Each read builds a new credential from the current box texts, so later edits do not
            // change results read earlier.
            get { return new NetworkCredential(userName.Text, password.Text); }
            set
            {
                // Setting fills both boxes, and the password stays masked by
                // UseSystemPasswordChar.
                userName.Text = value.UserName;
                password.Text = value.Password;
            }
        }
    }
}
