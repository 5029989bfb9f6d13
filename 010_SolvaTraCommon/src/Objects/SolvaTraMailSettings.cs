namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// Whom a provider mails about a changed file.
    /// </summary>
    public class SolvaTraMailSettings
    {
        public SolvaTraMailSettings(SolvaTraMailOptions options)
        {
            Options = options;
        }

        public SolvaTraMailOptions Options { get; set; }
    }
}
