namespace SolvaTra.Common.Rss
{
    #region Delegates

    /// <param name="e">Contains arguments for the IO error encountered</param>
    public delegate void RssReaderErrorEventHandler(object sender, RssReaderErrorEventArgs e);

    #endregion
}
