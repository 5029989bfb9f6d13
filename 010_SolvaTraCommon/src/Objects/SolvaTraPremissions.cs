/*
 * Owner is 0. ReadOnly aliases Read, and ReadWrite, Readwrite and ReadAndWrite all alias Write.
 */
namespace SolvaTra.Common.Objects
{
    public enum SolvaTraPremissions
    {
        Owner,
        Read,
        Write,
        UserSpecified,
        NoPermissions,
        ReadOnly = Read,
        ReadWrite = Write,
        Readwrite = Write,
        ReadAndWrite = Write
    }
}
