namespace SolvaTra.ServiceProviders
{
    using Google.GData.Client;
    using SolvaTra.Common.Objects;
    using System;
    using System.IO;
    using System.Net;

    public partial class GoogleSitesServiceProvider : AbstractServiceProvider
    {
        /// <summary>
        /// Treats the failure as retriable when its full text, including inner exceptions and
        /// stack, contains any one of four fixed markers; the first match wins and any other text
        /// is not retried.
        /// </summary>
        private static bool IsRetriableError(Exception exception)
        {
            string text = exception.ToString();
            if (aw(text, StringTable.Messages.mk1X6cchw(30910)))
            {
                return true;
            }
            if (aw(text, StringTable.Messages.mk1X6cchw(30920)))
            {
                return true;
            }
            if (aw(text, StringTable.Messages.mk1X6cchw(30930)))
            {
                return true;
            }
            return aw(text, StringTable.Messages.mk1X6cchw(30940));
        }

        /// <summary>
        /// Empty input gives two empty strings. Otherwise fullName is the text after the
        /// last-searched separator (all of value if none), and shortName is fullName cut at its own
        /// separator (all of fullName if none).
        /// </summary>
        private void SplitUserAndDomain(string value, out string fullName, out string shortName)
        {
            qnKST4XMo0eWQKKb0sW(lRCrbAXXxsAQ6p5rYMC(), StringTable.Messages.mk1X6cchw(30950));
            // The length is taken after the ba transform, so a value that becomes empty there is
            // handled like null.
            if (value == null || am(ba(value)) == 0)
            {
                fullName = string.Empty;
                shortName = string.Empty;
            }
            else
            {
                int index = whU6fmj2IUwEWTwr5Bm(value, StringTable.Messages.mk1X6cchw(31066));
                if (index == -1)
                {
                    fullName = value;
                }
                else
                {
                    // Index plus one skips the separator itself; the length is everything after it
                    // to the end.
                    fullName = (string)Cy7Ldsj7ZVgelFcfUxy(value, index + 1, am(value) - index - 1);
                }
                index = an(fullName, StringTable.Messages.mk1X6cchw(31072));
                if (index == -1)
                {
                    shortName = fullName;
                }
                else
                {
                    // Keeps only the part before the separator, so shortName is never longer than
                    // fullName.
                    shortName = (string)Cy7Ldsj7ZVgelFcfUxy(fullName, 0, index);
                }
            }
            qnKST4XMo0eWQKKb0sW(lRCrbAXXxsAQ6p5rYMC(), StringTable.Messages.mk1X6cchw(31078));
        }

        /// <summary>
        /// Returns null both for a null file and for a file without the expected key, so callers
        /// cannot tell the two apart.
        /// </summary>
        private static string GetFileResourceId(SolvaTraFileMetadata file)
        {
            if (file != null && kBdPgbjAtkmdKBAumVw(gbvn2pM1JJdl3GEARHO(file), StringTable.Messages.mk1X6cchw(31192)))
            {
                return mbmcYDMtWfUEfxEA5LP(gbvn2pM1JJdl3GEARHO(file), StringTable.Messages.mk1X6cchw(31212)).ToString();
            }
            return null;
        }

        private static string GetFolderResourceId(SolvaTraFolder folder)
        {
            if (folder != null && kBdPgbjAtkmdKBAumVw(eRCxj9jZdBsaukoZ95n(folder), StringTable.Messages.mk1X6cchw(31232)))
            {
                return mbmcYDMtWfUEfxEA5LP(eRCxj9jZdBsaukoZ95n(folder), StringTable.Messages.mk1X6cchw(31252)).ToString();
            }
            return null;
        }

        /// <summary>
        /// The Capabilities object is created once and reused, so flags set earlier stay unless
        /// reset below.
        /// </summary>
        private void ConfigureCapabilities(NetworkCredential credential)
        {
            if (Capabilities == null)
            {
                Capabilities = new SolvaTraProviderCapabilities();
            }
            // This flag is switched off only for a known non-Apps account; a null credential
            // leaves it as it was.
            if (credential != null && !CheckIsAppsAccount((string)xQYyTlMjbeMAEcKuCse(credential)))
            {
                fx1mZ3jI48Q6QaPxjuM(Capabilities, false);
            }
            m0USQAjcALWUhMJAdNK(Capabilities, false);
            qDjK5qjBKFlZM86tskn(Capabilities, false);
            G2QtYxja6U4VtqiDA5f(Capabilities, false);
            m0USQAjcALWUhMJAdNK(Capabilities, false);
            tgyjEyjfg5tUTkt5r0Z(Capabilities, false);
            b62lPyjJJx6vS1aLD5o(Capabilities, false);
            GGrfqhj0Crxme2juI0T(Capabilities, false);
            SqTqYdjSsXPmcxnNSyR(Capabilities, false);
            dlYsIVjKtdjbkT5ErTb(Capabilities, true);
            oOSTXhjkDdXgEOUUtgS(Capabilities, false);
            bb(Capabilities, true);
            bc(Capabilities, false);
            s5HQnnjvO0vj6mJpDRy(Capabilities, true);
        }

        /// <summary>
        /// A new entry returns a fixed address at once. For an existing entry the stored copy is
        /// looked up again and compared with the one passed in, and a mismatch is logged and then
        /// thrown.
        /// </summary>
        private string ResolveEntryUrl(SolvaTraFileMetadata file, bool isNew)
        {
            if (isNew)
            {
                return StringTable.Messages.mk1X6cchw(31272);
            }
            SolvaTraFileMetadata current = (SolvaTraFileMetadata)KlGEUFMKC2IaIZbGKfk(this, dg88d6XUU4XBUjYN1Q3(file));
            if (!UQ7vjDjb3nW1HCZISnv(this, bd(file), bd(current)))
            {
                return StringTable.Messages.mk1X6cchw(31486);
            }
            gy6xwvjDGapglpJFbh7(lRCrbAXXxsAQ6p5rYMC(), StringTable.Messages.mk1X6cchw(31278), bd(file), bd(current));
            throw new ApplicationException(StringTable.Messages.mk1X6cchw(31476));
        }

        /// <summary>
        /// The order matters: the trailing character is dropped first, then the tail after the last
        /// separator becomes UserEmail, then that tail is removed, and only then is the site name
        /// read from what is left.
        /// </summary>
        private void ParseSiteUrl(string siteUrl)
        {
            if (Ev6DaKjmccYMpQtymwo(siteUrl, StringTable.Messages.mk1X6cchw(31492)))
            {
                // Removing the trailing separator keeps the following search from finding an empty
                // last segment.
                siteUrl = (string)lOyZn7jleM7UoMinald(siteUrl, am(siteUrl) - 1);
            }
            UserEmail = (string)oKPK3xMrwINJqkuXpaG(siteUrl, whU6fmj2IUwEWTwr5Bm(siteUrl, StringTable.Messages.mk1X6cchw(31498)) + 1);
            siteUrl = (string)lOyZn7jleM7UoMinald(siteUrl, whU6fmj2IUwEWTwr5Bm(siteUrl, StringTable.Messages.mk1X6cchw(31504)));
            SiteName = (string)oKPK3xMrwINJqkuXpaG(siteUrl, whU6fmj2IUwEWTwr5Bm(siteUrl, StringTable.Messages.mk1X6cchw(31510)) + 1);
        }

        private string BuildFeedUrl(SitesFeedType feedType)
        {
            // The feed type name is transformed before it is placed in the template with the site
            // name and user email, so ParseSiteUrl must run first.
            return (string)rIh1QAMg3cfuPijAOcL(StringTable.Messages.mk1X6cchw(31516), SQaG8lMCpwn26mWUeUr(feedType.ToString()), SiteName, UserEmail);
        }

        /// <summary>
        /// Uploads the file as a new entry under parent and returns the first entry of the server
        /// response. An empty title falls back to a value taken from the entry itself.
        /// </summary>
        private AtomEntry CreateContentEntry(string filePath, string contentType, AtomEntry parent, string title, string summary)
        {
            SiteEntry entry = new SiteEntry();
            AtomCategory category = new AtomCategory(StringTable.Messages.mk1X6cchw(31606), (AtomUri)rsmYwpX4DnyRvalQksU(StringTable.Messages.mk1X6cchw(31704)));
            ER5FlPXVaVEoNgD7LDj(category, StringTable.Messages.mk1X6cchw(31782));
            ((AtomCollectionBase<AtomCategory>)dE9etCXsPNeoVbRORje(entry)).Add(category);
            AtomLink parentLink = new AtomLink(StringTable.Messages.mk1X6cchw(31806), StringTable.Messages.mk1X6cchw(31850));
            qYlG7aXKsJ3TdRdq4g3(parentLink, be(parent));
            ((AtomCollectionBase<AtomLink>)GRToqfXH74Yulxrhlog(entry)).Add(parentLink);
            Pq358qMEcK405907X2m(entry, new MediaFileSource(filePath, contentType));
            shuYEtXfW2eheYePxVp(fPssWaXaCUyONpXq7tN(entry), contentType);
            if (!MMRSbBzZiJ9NFV2Ajl(title))
            {
                bf(dx4P5OM9sFJrM8DEWwL(entry), title);
            }
            else
            {
                bf(dx4P5OM9sFJrM8DEWwL(entry), tF7IKcjyD72LhMXZvJ9(Ow4PwIjxQN8lZr8Ub78(entry)));
            }
            bf(bg(entry), summary);
            Stream stream = null;
            try
            {
                try
                {
                    Uri feedUri = new Uri(BuildFeedUrl(SitesFeedType.Content));
                    // The stream the insert returns is read into a feed here and always closed in
                    // the finally block, even when parsing fails.
                    stream = (Stream)x0hCcLXLKV3F0U4dvyy(ServiceHolder.Service, feedUri, entry, GDataRequestType.Insert);
                    AtomFeed feed = new AtomFeed(feedUri, ServiceHolder.Service);
                    AKIJcHXvt8W0H0TWYTo(feed, stream, AlternativeFormat.Atom);
                    return ((AtomCollectionBase<AtomEntry>)pDqXGfXbXKfaUeEBIWd(feed))[0];
                }
                catch (GDataRequestException ex)
                {
                    MLuhDDjnwvgxhmO8ULW(lRCrbAXXxsAQ6p5rYMC(), a3nkh7jOnq3R2EKZUsA(StringTable.Messages.mk1X6cchw(31940), ex));
                    // Only a response whose text holds one marker turns into an
                    // ApplicationException with its own message; every other request failure
                    // becomes a plain Exception and the original is kept only in the log.
                    if (bh(ex) != null && aw(wENrXaMljNDEEgfOAkx(bh(ex)), StringTable.Messages.mk1X6cchw(32126)))
                    {
                        throw new ApplicationException(StringTable.Messages.mk1X6cchw(32136));
                    }
                    throw new Exception(StringTable.Messages.mk1X6cchw(32370));
                }
            }
            finally
            {
                if (stream != null)
                {
                    QS9y3VXQ4tBBRSgA8LJ(stream);
                }
            }
        }

        /// <summary>
        /// Builds the same entry as CreateContentEntry but sends it as an update to the file's
        /// stored address.
        /// </summary>
        private AtomEntry UpdateContentEntry(string filePath, SolvaTraFileMetadata file, string contentType, AtomEntry parent, string title, string summary)
        {
            SiteEntry entry = new SiteEntry();
            AtomCategory category = new AtomCategory(StringTable.Messages.mk1X6cchw(32496), (AtomUri)rsmYwpX4DnyRvalQksU(StringTable.Messages.mk1X6cchw(32594)));
            ER5FlPXVaVEoNgD7LDj(category, StringTable.Messages.mk1X6cchw(32672));
            ((AtomCollectionBase<AtomCategory>)dE9etCXsPNeoVbRORje(entry)).Add(category);
            AtomLink parentLink = new AtomLink(StringTable.Messages.mk1X6cchw(32696), StringTable.Messages.mk1X6cchw(32740));
            qYlG7aXKsJ3TdRdq4g3(parentLink, be(parent));
            ((AtomCollectionBase<AtomLink>)GRToqfXH74Yulxrhlog(entry)).Add(parentLink);
            Pq358qMEcK405907X2m(entry, new MediaFileSource(filePath, contentType));
            shuYEtXfW2eheYePxVp(fPssWaXaCUyONpXq7tN(entry), contentType);
            if (!MMRSbBzZiJ9NFV2Ajl(title))
            {
                bf(dx4P5OM9sFJrM8DEWwL(entry), title);
            }
            else
            {
                bf(dx4P5OM9sFJrM8DEWwL(entry), tF7IKcjyD72LhMXZvJ9(Ow4PwIjxQN8lZr8Ub78(entry)));
            }
            bf(bg(entry), summary);
            AtomEntry result = null;
            try
            {
                // The edit address is built from the file's stored string, so a malformed value
                // throws UriFormatException here, outside the catch.
                LXAQdTjtolN3xqPeP6H(entry, ugYuRiMoLydk4hbmDHi(new Uri((string)dg88d6XUU4XBUjYN1Q3(file))));
                result = ((Service)ServiceHolder.Service).Update<SiteEntry>(entry);
            }
            catch (GDataRequestException ex)
            {
                // The error is handed off here. If that call returns without throwing, null is
                // returned as the result.
                rJnJjejE09AWtRJCo2o(IMwjJ8jWu1JoyWa8eY2(ex));
            }
            return result;
        }
    }
}
