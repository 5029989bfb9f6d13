namespace SolvaTra.Contacts.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;

    using ResourceStrings;

    using SolvaTra.Common.Interfaces;
    using SolvaTra.Contacts.Interfaces;
    using SolvaTra.Common.Log;
    using SolvaTra.Common.Objects;

    public partial class SolvaTraContactPicker : UserControl
    {
        #region Fields

        /// <summary>
        /// The contacts
        /// </summary>
        private readonly List<KeyValuePair<int, List<SolvaTraContact>>> contacts;

        /// <summary>
        /// The contact providers
        /// </summary>
        private List<ISolvaTraContactProvider> contactProviders;

        /// <summary>
        /// The number of replies from the contact providers
        /// </summary>
        private int contactRepliesCount;

        /// <summary>
        /// The on contact text changed
        /// </summary>
        private Action onContactTextChanged;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SolvaTraContactPicker"/> class - Default
        /// Constructor
        /// </summary>
        public SolvaTraContactPicker()
        {
            // Initialize variables
            this.contacts = new List<KeyValuePair<int, List<SolvaTraContact>>>();

            // Required for Windows.Forms Class Composition Designer support
            this.InitializeComponent();
        }
        #endregion
        #region Delegates

        /// <summary>
        /// Delegate for the window update
        /// </summary>
        private delegate void UpdateAutoCompleteHandler();

        #endregion

        #region Events

        /// <summary>
        /// Gets or sets OnContactTextChanged.
        /// </summary>
        public event Action OnContactTextChanged
        {
            add
            {
                Action handler = this.onContactTextChanged;
                Action assumed;

                // Retry until no other thread has swapped the delegate between our read and the
                // exchange. CompareExchange returns the value it found, and a match with the
                // assumed value means the combined handler was stored.
                do
                {
                    assumed = handler;
                    Action value2 = (Action)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.onContactTextChanged, value2, assumed);
                }
                while (handler != assumed);
            }

            remove
            {
                Action handler = this.onContactTextChanged;
                Action assumed;

                // This is the same lock-free retry as in add. Removing a handler that was never
                // added stores the list unchanged, and the loop still ends.
                do
                {
                    assumed = handler;
                    Action value2 = (Action)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.onContactTextChanged, value2, assumed);
                }
                while (handler != assumed);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is in a read only state or not
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return this.contactTextBox.ReadOnly;
            }

            set
            {
                this.contactTextBox.ReadOnly = value;
                // The back colour is set back to the normal window colour so that a read-only box
                // keeps the same look as an editable one.
                this.contactTextBox.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Window);
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the email address
        /// </summary>
        public string EmailAddress
        {
            // When the text contains the marker used by the name form, only the address part is
            // cut out. Otherwise the text is returned exactly as typed.
            get
            {
                // Check to see if the email address contains the display name
                if (!this.contactTextBox.Text.Contains(d.nWiFWyZDv(1144)))
                {
                    // Return the contents of the text box without changing it
                    return this.contactTextBox.Text;
                }

                // Get the email address from the display name
                return this.contactTextBox.Text.Substring(
                    this.contactTextBox.Text.IndexOf(d.nWiFWyZDv(1152)) + 1, 
                    this.contactTextBox.Text.Length - this.contactTextBox.Text.IndexOf(d.nWiFWyZDv(1158)) - 2);
            }

            set
            {
                // Setting the text raises TextChanged, so subscribers of OnContactTextChanged are
                // notified here too.
                this.contactTextBox.Text = value;
            }
        }

        #region Public Methods

        /// <summary>
        /// Populates the contacts with a set of email addresses
        /// </summary>
        public void Populate()
        {
            // Lets go
            this.AsyncGetAllContacts();
        }

        /// <summary>
        /// Adds a contact provider that has been wired up with the control's contact requirements
        /// </summary>
        /// <param name="provider">
        /// The provider implementing ISolvaTraContactsProvider interface
        /// </param>
        public void AddContactProvider(ISolvaTraContactProvider provider)
        {
            // Check if contacts provider were previously set
            if (this.contactProviders == null)
            {
                // Create a new contacts provider
                this.contactProviders = new List<ISolvaTraContactProvider>();
            }

            // Add the contact provider to the contact providers
            this.contactProviders.Add(provider);
        }

        #endregion

        #region Methods

        /// <summary>
        /// AsyncGetAllContacts
        /// </summary>
        private void AsyncGetAllContacts()
        {
            // AddContactProvider must be called at least once before Populate, because the
            // provider list is only created there and the loop below reads its Count.
            LoggerManager.Logger.Debug(d.nWiFWyZDv(1164));

            // Clear existing contacts from the list
            this.contacts.Clear();
            // Reset the counter before any request starts, because replies may arrive on other
            // threads and are compared against the provider count for this round only.
            this.contactRepliesCount = 0;

            // Loop through all our contact providers
            for (int count = 0; count < this.contactProviders.Count; count++)
            {
                // Start the get process
                this.contactProviders[count].GetContactsCompleted +=
                    this.GetContactsCompleted;
                // The provider's index is passed as the user token. The completion handler
                // converts it back to find the provider to unsubscribe and to tag its contact
                // list, so a provider must return the token unchanged.
                this.contactProviders[count].GetContactsAsync(count);
            }

            LoggerManager.Logger.Debug(d.nWiFWyZDv(1250));
        }

        /// <summary>
        /// The get contacts completed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void GetContactsCompleted(object sender, GetContactsCompletedEventArgs e)
        {
            // Every reply counts once toward the total, whether it carries contacts, an error or
            // neither. When the count reaches the number of providers, the suggestions are rebuilt
            // through Invoke on the control's thread.
            LoggerManager.Logger.Debug(d.nWiFWyZDv(1334));

            // Clear up the handler
            this.contactProviders[Convert.ToInt32(e.UserToken)].GetContactsCompleted -=
                        this.GetContactsCompleted;

            // Check if any contacts were returned 
            if (e.Contacts != null)
            {
                LoggerManager.Logger.Debug(d.nWiFWyZDv(1438));

                // Add the contacts (replies of several providers may arrive at once)
                lock (this.contacts)
                    this.contacts.Add(
                        new KeyValuePair<int, List<SolvaTraContact>>(Convert.ToInt32(e.UserToken), e.Contacts));
            }
            else if (e.Errors != null)
            {
                // An error is only logged. The reply still counts, so one failing provider does
                // not keep the picker waiting.
                LoggerManager.Logger.Debug(d.nWiFWyZDv(1550) + e.Errors.Message);
            }

            // Increment the count; check if all the contacts were returned
            if (System.Threading.Interlocked.Increment(ref this.contactRepliesCount) == this.contactProviders.Count)
            {
                // Check if the thread needs to be inveked
                if (this.InvokeRequired)
                {
                    // Create the new delegate for the window call
                    this.Invoke(new UpdateAutoCompleteHandler(this.UpdateAutoComplete));
                }
                else
                {
                    this.UpdateAutoComplete();
                }
            }
            LoggerManager.Logger.Debug(d.nWiFWyZDv(1658));
        }

        /// <summary>
        /// Refreshes the contacts with any changes to the input
        /// </summary>
        private void UpdateAutoComplete()
        {
            // A fresh collection replaces the whole source, so suggestions from an earlier
            // Populate call do not remain alongside the new ones.
            LoggerManager.Logger.Debug(d.nWiFWyZDv(1760));

            // Create the new contact collection
            AutoCompleteStringCollection autoCompleteStringCollection = new AutoCompleteStringCollection();

            // Loop through all our contacts setting up the autocomplete
            // collection
            for (int provCount = 0; provCount < this.contacts.Count; provCount++)
            {
                for (int contactCount = 0; contactCount < this.contacts[provCount].Value.Count; contactCount++)
                {
                    // Loop through the emails
                    for (int emailCount = 0;
                         emailCount < this.contacts[provCount].Value[contactCount].Emails.Count;
                         emailCount++)
                    {
                        // Save the contact information into variables so they
                        // are not overwritten
                        string emailAddress =
                            this.contacts[provCount].Value[contactCount].Emails[emailCount].Address;
                        // Each address adds two entries, the bare address and the form with the
                        // name. For example, a contact with 2 addresses yields 4 suggestions, with
                        // the name repeated for each address.
                        string name = this.contacts[provCount].Value[contactCount].Name;

                        // Add the address
                        autoCompleteStringCollection.Add(emailAddress);

                        // Add the email address and full name
                        autoCompleteStringCollection.Add(name + d.nWiFWyZDv(1878) + emailAddress + d.nWiFWyZDv(1886));
                    }
                }
            }

            // Set the new collection as the data source
            this.contactTextBox.AutoCompleteCustomSource = autoCompleteStringCollection;

            LoggerManager.Logger.Debug(d.nWiFWyZDv(1892));
        }

        /// <summary>
        /// The contact text box text changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void contactTextBoxTextChanged(object sender, EventArgs e)
        {
            // Check if there is a handler set
            if (this.onContactTextChanged != null)
            {
                // Invoke the method
                this.onContactTextChanged();
            }
        }

        #endregion

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The designer components are only disposed on an explicit Dispose, not during
            // finalization.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            // Perform the base dispose
            base.Dispose(disposing);
        }
    }
}
