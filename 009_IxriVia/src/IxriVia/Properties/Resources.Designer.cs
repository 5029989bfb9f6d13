namespace IxriVia.Properties
{
    /// <summary>
    /// The add-in's own resources: the HTML and text templates of the shared-document list it
    /// writes into a mail, and the pattern that finds that list again.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("IxriVia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
