using System.IO;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Utilities
{
    public static partial class CommonUtilities
    {
        /// <summary>
        /// The folder kept for one provider account's local data (created when missing).
        /// </summary>
        public static string GetProviderDataDirectory(ISolvaTraServiceProvider provider)
        {
            string name = provider.UniqueId ?? provider.ProviderName;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            string directory = Path.Combine(Path.Combine(AppDataPath, "Providers"), name);
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
