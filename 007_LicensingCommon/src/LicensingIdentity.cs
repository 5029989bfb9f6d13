using System.Security.Principal;

namespace LicensingCommon
{
    public class LicensingIdentity : IIdentity
    {
        public LicensingIdentity()
        {
            this.IsAuthenticated = false;
        }

        public LicensingIdentity(string userName, int userId, string password)
        {
            this.IsAuthenticated = true;
            this.Name = userName;
            this.UserId = userId;
            this.Password = password;
        }

        #region IIdentity Members

        public string AuthenticationType
        {
            get { return "Forms"; }
        }

        public bool IsAuthenticated
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        #endregion

        public int UserId
        {
            get;
            private set;
        }


        public string Password
        {
            get;
            set;
        }
    }
}
