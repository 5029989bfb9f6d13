/*
 * Details of a social profile. The id and the fetch time are fixed at construction, and the
 * descriptive fields, status and work history can be set freely.
 */
using System;

namespace SolvaTra.Common.Objects.Social
{
    public class SocialProfile
    {
        /// <summary>
        /// Without an explicit time, the fetch time is DateTime.UtcNow at construction.
        /// </summary>
        public SocialProfile(SocialProfileId id) : this(id, DateTime.UtcNow) {}

        public SocialProfile(SocialProfileId id, DateTime lastContactUpdateTime)
        {
            // The lastContactUpdateTime argument becomes FetchTime.
            FetchTime = lastContactUpdateTime;
            Id = id;
        }

        public SocialProfileId Id { get; private set; }
        public string DisplayName { get; set; }
        public SocialStatus Status { get; set; }
        public string PhoneNumber { get; set; }
        public string Summary { get; set; }
        public string Title { get; set; }
        public string Company { get; set; }
        public Uri ProfileUri { get; set; }
        public Uri AvatarUri { get; set; }
        public string Education { get; set; }
        public string Department { get; set; }
        public WorkDetails[] Experience { get; set; }
        public DateTime FetchTime { get; private set; }
    }
}
