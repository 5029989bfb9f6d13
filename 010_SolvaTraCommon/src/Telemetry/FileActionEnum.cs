namespace SolvaTra.Common.Telemetry
{
    /// <summary>
    /// Office file actions enums
    /// </summary>
    public enum FileActionEnum
    {
        /// <summary>
        /// Open an Office file
        /// </summary>
        Open,

        /// <summary>
        /// Save an Office file
        /// </summary>
        Save,
    }
}
