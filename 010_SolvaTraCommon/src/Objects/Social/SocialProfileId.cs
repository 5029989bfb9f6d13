using System;

namespace SolvaTra.Common.Objects.Social
{
    /// <summary>
    /// Identifies a profile within one social provider; equal by provider and id.
    /// </summary>
    [Serializable]
    public sealed class SocialProfileId
    {
        public SocialProfileId(string providerName, string id)
        {
            this.ProviderName = providerName;
            this.Id = id;
        }

        public string ProviderName { get; private set; }
        public string Id { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as SocialProfileId;
            return other != null && other.ProviderName == this.ProviderName && other.Id == this.Id;
        }

        public override int GetHashCode()
        {
            return (this.ProviderName ?? string.Empty).GetHashCode() ^ (this.Id ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return this.ProviderName + ":" + this.Id;
        }
    }

    /// <summary>
    /// The latest status line of a social profile.
    /// </summary>
    [Serializable]
    public class SocialStatus
    {
        public string Text { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>
    /// One job of a profile's work experience.
    /// </summary>
    [Serializable]
    public class WorkDetails
    {
        public string Company { get; set; }
        public string Title { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool IsCurrent { get; set; }
    }
}
