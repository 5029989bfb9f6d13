namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// Shows a short message in a popup that closes by itself after the given time.
    /// </summary>
    public interface IPopupNotifier
    {
        void Show(string message, int durationInMilliseconds);
    }
}
