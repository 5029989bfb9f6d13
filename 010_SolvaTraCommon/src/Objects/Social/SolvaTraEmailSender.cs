using System;

namespace SolvaTra.Common.Objects.Social
{
    /// <summary>
    /// The sender of an e-mail, whose social data is looked up.
    /// </summary>
    [Serializable]
    public class SolvaTraEmailSender
    {
        public SolvaTraEmailSender(string email, string name)
        {
            this.Email = email;
            this.Name = name;
        }

        public string Email { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} <{1}>", this.Name, this.Email);
        }
    }
}
