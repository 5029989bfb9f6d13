using Xunit;

namespace SolvaTra.Tests
{
    /// <summary>
    /// Tests that change process-wide state (HOME, the settings folders) run one at a time.
    /// </summary>
    [CollectionDefinition("Environment", DisableParallelization = true)]
    public class EnvironmentCollection
    {
    }
}
