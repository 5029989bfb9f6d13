/*
 * Adds the Jive server fields to an account. AccountSettings.Load creates this class for the Jive
 * type and calls LoadProperties, Serialize calls SerializeProperties, and copying passes the
 * fields across. Missing or unreadable values fall back to the defaults a new account gets.
 */
using System;
using System.Xml.Linq;

namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// A Jive server account: its address, its priority (0 is the primary account) and whether it is enabled.
    /// </summary>
    public class JiveAccountSettings : AccountSettings
    {
        private const string ServerAddressNode = "ServerAddress";
        private const string PriorityNode = "Priority";
        private const string EnabledNode = "Enabled";

        public JiveAccountSettings()
            : base(AccountType.Jive)
        {
            // These defaults match the LoadProperties fallbacks, so a new account and one read
            // from an element without these children agree.
            Priority = 1;
            Enabled = true;
        }

        public Uri ServerAddress { get; set; }
        public int Priority { get; set; }
        public bool Enabled { get; set; }

        public override void SetAccountProperties(AccountSettings other)
        {
            base.SetAccountProperties(other);
            var jive = other as JiveAccountSettings;
            // Copying from a plain AccountSettings keeps this object's current Jive values.
            if (jive != null)
            {
                ServerAddress = jive.ServerAddress;
                Priority = jive.Priority;
                Enabled = jive.Enabled;
            }
        }

        protected override void LoadProperties(XElement xml)
        {
            string address = ReadElement(xml, ServerAddressNode);
            ServerAddress = string.IsNullOrEmpty(address) ? null : new Uri(address);
            int priority;
            Priority = int.TryParse(ReadElement(xml, PriorityNode), out priority) ? priority : 1;
            bool enabled;
            // Only a readable "false" disables the account: a missing, empty or unparsable value
            // leaves it enabled.
            Enabled = !bool.TryParse(ReadElement(xml, EnabledNode), out enabled) || enabled;
        }

        protected override void SerializeProperties(XElement xml)
        {
            // A null address is written as an empty element, which ReadElement reads back as null.
            xml.Add(new XElement(ServerAddressNode, ServerAddress == null ? null : ServerAddress.ToString()),
                new XElement(PriorityNode, Priority),
                new XElement(EnabledNode, Enabled));
        }
    }
}
