/*
 * Carries no data of its own; the type alone signals the change.
 */
namespace SolvaTra.Common.Context.Events
{
public sealed class BrandingChangedEventArgs : SolvaTraContextEventArgs {}
}
