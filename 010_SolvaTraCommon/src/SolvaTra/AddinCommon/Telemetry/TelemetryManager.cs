using System.Collections.Generic;
using SolvaTra.Common.Log;
using SolvaTra.Common.Telemetry;

namespace SolvaTra.AddinCommon.Telemetry
{
    /// <summary>
    /// Counts the user's actions in the add-in, per action, with the Office build they ran on.
    /// </summary>
    public static class TelemetryManager
    {
        private static readonly Dictionary<TelemetryActionEnum, int> Counts = new Dictionary<TelemetryActionEnum, int>();
        private static string officeBuild;

        public static void SetOfficeBuild(string build)
        {
            officeBuild = build;
        }

        public static void CountAction(TelemetryAction action)
        {
            int count;
            lock (Counts)
            {
                Counts.TryGetValue(action.Action, out count);
                Counts[action.Action] = ++count;
            }
            LoggerManager.Logger.Info("Telemetry: {0} #{1} on Office {2}", action, count, officeBuild);
        }
    }
}
