/*
 * Online is 0, the default, and StatusOffline aliases Offline.
 */
namespace SolvaTra.Common.Offline
{
    public enum ServerStatuses
    {
        Online,
        Offline,
        Unknown,
        Manual,
        StatusOffline = Offline
    }
}
