/*
 * Describes one merge change with its text, a three-state status, and Accept and Reject actions.
 */
namespace SolvaTra.Common.Interfaces
{
    public enum MergeChangeStatus
    {
        Pending,
        Accepted,
        Rejected
    }

    public interface IMergeChange
    {
        MergeChangeStatus Status { get; }
        string ChangeInformation { get; }
        void Accept();
        void Reject();
    }
}
