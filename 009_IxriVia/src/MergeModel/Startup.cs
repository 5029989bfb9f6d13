namespace Bootstrap
{
    /// <summary>The engine's one-time start-up, run by the classes that log before their first use.</summary>
    internal static class Startup
    {
        private static readonly object sync = new object();
        private static bool done;

        /// <summary>Configures logging from the host's configuration file once, unless something configured it already.</summary>
        public static void Initialize()
        {
            lock (sync)
            {
                if (done) return;
                done = true;
                if (!log4net.LogManager.GetRepository().Configured) log4net.Config.XmlConfigurator.Configure();
            }
        }
    }
}
