/*
 * Empty marker type; handlers get only the data in the base arguments.
 */
namespace SolvaTra.Common.Context.Events
{
    using System.Diagnostics.CodeAnalysis;

    public sealed class DbMalformedEventArgs : SolvaTraContextEventArgs
    {
    }
}
