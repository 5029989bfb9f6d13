namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// One message taken from a split email thread: its HTML body and its sender.
    /// </summary>
    public class EmailThread
    {
        public string HtmlBody { get; set; }

        public Contact Sender { get; set; }

        public override string ToString()
        {
            // The text comes entirely from Sender, so Sender must be set before this is called.
            return this.Sender.ToString();
        }
    }
}
