using System.Net;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    /// <summary>
    /// The VelnoDor sign-in fields: user name and password (VelnoDorCredentialsValidator checks them).
    /// </summary>
    public class VelnoDorLoginControl : UserControl, ILoginControl
    {
        private readonly TextBox userName = new TextBox { Left = 90, Top = 8, Width = 200 };
        private readonly TextBox password = new TextBox { Left = 90, Top = 36, Width = 200, UseSystemPasswordChar = true };

        public VelnoDorLoginControl()
        {
            Size = new System.Drawing.Size(300, 64);
            Controls.Add(new Label { Text = "User name:", Left = 4, Top = 11, AutoSize = true });
            Controls.Add(new Label { Text = "Password:", Left = 4, Top = 39, AutoSize = true });
            Controls.Add(userName);
            Controls.Add(password);
        }

        public NetworkCredential Credentials
        {
            get { return new NetworkCredential(userName.Text, password.Text); }
        }
    }
}
