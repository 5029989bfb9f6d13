using System;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// One entry of a site's activity feed: who did what to which item, and when.
    /// </summary>
    public class SolvaTraActivity : SolvaTra.Common.Interfaces.ISolvaTraObject
    {
        public enum Type
        {
            DELETED,
            ADDED,
            UPDATED
        }

        public string updatedBy;
        public string updatedByName;
        public DateTime date;
        public Type activityType;
        public string itemId;

        public override string ToString()
        {
            return string.Format("{0} {1} by {2} at {3}", activityType, itemId, updatedByName ?? updatedBy, date);
        }
    }
}
