/*
 * Groups merge changes so that all of them can be accepted or rejected together.
 */
namespace SolvaTra.Common.Interfaces
{
    public interface IMergeChanges
    {
        IMergeChange[] Changes { get; }
        void AcceptAll();
        void RejectAll();
    }
}
