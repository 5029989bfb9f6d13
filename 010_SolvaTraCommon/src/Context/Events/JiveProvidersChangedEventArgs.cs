/*
 * Marker with no data; the type alone tells handlers what changed.
 */
namespace SolvaTra.Common.Context.Events
{
    public sealed class JiveProvidersChangedEventArgs : SolvaTraContextEventArgs { }
}
