using System;

namespace LicensingCommon
{
    /// <summary>
    /// Represents a Provider
    /// </summary>
    [Serializable]
    public class Provider
    {
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int Id { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the number of days in the trial.
        /// </summary>
        /// <value>
        /// The trial period days.
        /// </value>
        public int TrialPeriodDays { get; set; }
    }
}
