/*
 * Email address kinds: Home is 0, Work is 1, Other is 2.
 */
namespace SolvaTra.Common.Objects
{
    public enum SolvaTraEmailTypes
    {
        Home,
        Work,
        Other
    }
}
