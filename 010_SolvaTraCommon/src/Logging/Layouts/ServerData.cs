/*
 * A two-value setting: None is 0 and IP is 1.
 */
namespace SolvaTra.Common.Logging.Layouts
{
    public enum ServerData
    {
        None,
        IP
    }
}
