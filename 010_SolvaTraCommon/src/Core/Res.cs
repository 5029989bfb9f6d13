/*
 * Keeps one fixed English text per SID in a static table and hands it out by id through Get. The
 * enum and the table are matched by hand, so each new SID needs its own entry here.
 */
using System.Collections.Generic;

namespace SolvaTra.Common.Core
{
    /// <summary>
    /// Ids of the texts of the social providers.
    /// </summary>
    public enum SID
    {
        /// <summary>
        /// The member order only sets the enum values; each text is found by its SID key, not by
        /// position.
        /// </summary>
        ProviderIOThreadName,
        Personal,
        PersonalToolTip,
        UserFeeds,
        UserFeedsToolTip,
        Documents,
        DocumentsToolTip,
        Emails,
        EmailsToolTip,
        Combined,
        CombinedToolTip,
        ErrorWhileTryingToDownloadContactInformation,
        ErrorWhileTryingToGetContactFeeds,
        ErrorWhileTryingToGetContactInformation,
        ClickEventDoLogin,
        ClickEventLogedOn,
        ClickEventTryLogInFail
    }

    /// <summary>
    /// The texts of the social providers, by id ({0} is the provider name or the error where a text has it).
    /// </summary>
    public static class Res
    {
        /// <summary>
        /// The table is filled once by the static initializer and never written afterwards, so Get
        /// only ever reads it.
        /// </summary>
        private static readonly Dictionary<SID, string> Texts = new Dictionary<SID, string>
        {
            { SID.ProviderIOThreadName, "{0} IO thread" },
            { SID.Personal, "Personal" },
            { SID.PersonalToolTip, "Personal information" },
            { SID.UserFeeds, "User feeds" },
            { SID.UserFeedsToolTip, "The user's feeds" },
            { SID.Documents, "Documents" },
            { SID.DocumentsToolTip, "Documents shared with the user" },
            { SID.Emails, "Emails" },
            { SID.EmailsToolTip, "Emails with the user" },
            { SID.Combined, "Combined" },
            { SID.CombinedToolTip, "All of the user's data" },
            { SID.ErrorWhileTryingToDownloadContactInformation, "Error while trying to download contact information: {0}" },
            { SID.ErrorWhileTryingToGetContactFeeds, "Error while trying to get contact feeds: {0}" },
            { SID.ErrorWhileTryingToGetContactInformation, "Error while trying to get contact information: {0}" },
            { SID.ClickEventDoLogin, "Feed item clicked, logging in to {0}" },
            { SID.ClickEventLogedOn, "Logged in to {0}" },
            { SID.ClickEventTryLogInFail, "Logging in to {0} failed" }
        };

        public static string Get(SID id)
        {
            // An id with no entry, such as an int cast to SID outside the enum, makes the indexer
            // throw KeyNotFoundException. The text comes back unformatted, so "{0} IO thread" is
            // returned with its {0} still in place.
            return Texts[id];
        }
    }
}
