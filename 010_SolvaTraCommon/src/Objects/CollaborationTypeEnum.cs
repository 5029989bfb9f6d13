/*
 * Collaborators is explicitly 0, so it is the default; Shared is 1 and Private is 2.
 */
namespace SolvaTra.Common.Objects
{
    public enum CollaborationTypeEnum
    {
      Collaborators = 0,
      Shared,
      Private
    }
}
