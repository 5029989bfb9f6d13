/*
 * Added and Modified are aliases equal to New and Updated.
 */
namespace SolvaTra.Common.Objects
{
    public enum DataStatusChange
    {
        New,
        Updated,
        Deleted,
        NoChange,
        Added = New,
        Modified = Updated
    }
}
