/*
 * A node that reports whether it holds a folders tree.
 */
namespace SolvaTra.Common.Interfaces
{
    public interface ISolvaTraNode
    {
        bool IsFoldersTreeContainer { get; }
    }
}
