namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// Kinds of social data a provider can return.
    /// </summary>
    public enum SocialDataTypes
    {
        Info,
        UserFeed,
        Documents,
        Images, 
        Video,
        Emails, 
        Discussions,
        Contacts,
        Attachment,
        Blogs,
        Experience,
        Education,
        Recommendations,
        Polls,
        UserConflicts,
        
        /// <summary>
        /// For combining all data in a combined view elsewhere
        /// </summary>
        CombinedData,        
        
        /// <summary>
        /// For getting data about an appointment
        /// </summary>
        Appointment,
    }
}
