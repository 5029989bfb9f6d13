using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    public static class TitleAccessor
    {
        private class WebSiteTitle
        {
            public WebSiteTitle()
            {
                UpdateTime = DateTime.UtcNow;
            }

            public string Title { get; set; }
            public DateTime UpdateTime { get; set; }
        }

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly TimeSpan _cacheTime = TimeSpan.FromDays(1);
        /// <summary>
        /// Keyed by the argument as passed, not by the prefixed address; entries are never removed.
        /// </summary>
        private static Dictionary<string, WebSiteTitle> _titlesCache = new Dictionary<string, WebSiteTitle>();

        public static string GetWebPageTitle(string url)
        {
            try
            {
                WebSiteTitle webTitle;
                if (string.IsNullOrEmpty(url))
                {
                    return null;
                }
                var url2 = url;
                if (!url2.StartsWith("http://"))
                {
                    url2 = "http://" + url2;
                }
                lock (_titlesCache)
                {
                    if (!_titlesCache.TryGetValue(url, out webTitle))
                    {
                        _titlesCache[url] = webTitle = new WebSiteTitle();
                    }
                }
                lock (webTitle)
                {
                    // A hit needs a non-empty title less than one day old; empty results are
                    // stored but refetched on every call.
                    if (!string.IsNullOrEmpty(webTitle.Title) && (DateTime.UtcNow - webTitle.UpdateTime) < _cacheTime)
                    {
                        return webTitle.Title;
                    }
                    var resetEvent = new AutoResetEvent(false);
                    var page = (string)null;
                    // Tags each request, so a completion from a canceled earlier request cannot
                    // set the page.
                    var guid = Guid.NewGuid();

                    using (var webClient = new WebClient() { UseDefaultCredentials = false })
                    {
                        // The event is set on every completion, including canceled or failed ones,
                        // so the waits below can end early; page is set only on a clean result for
                        // the current request.
                        webClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler((s, e) =>
                        {
                            try
                            {
                                if (!e.Cancelled && guid == (Guid)e.UserState && e.Error == null)
                                {
                                    page = e.Result;
                                }
                                resetEvent.Set();
                            }
                            catch (Exception exc)
                            {
                                _log.Error("Error", exc);
                            }
                        });
                        webClient.CancelAsync();
                        resetEvent.WaitOne(1000);
                        webClient.DownloadStringAsync(new Uri(url2), guid);
                        if (!resetEvent.WaitOne(6000) || string.IsNullOrEmpty(page))
                        {
                            if (!url.StartsWith("http://") && !url.StartsWith("www."))
                            {
                                url2 = "http://www." + url;
                            }
                            webClient.CancelAsync();
                            resetEvent.WaitOne(1000);
                            guid = Guid.NewGuid();
                            webClient.DownloadStringAsync(new Uri(url2), guid);
                            // The retry's outcome is not checked here; the page test below
                            // decides.
                            resetEvent.WaitOne(3000);
                        }
                        string title = null;
                        if (!string.IsNullOrEmpty(page))
                        {
                            // Lookbehind and lookahead bound the text between "<title...>" and
                            // "</title>". The greedy [\s\S]* spans line breaks and runs to the
                            // last closing tag in the page.
                            var rx = new Regex(@"(?<=<title.*>)([\s\S]*)(?=</title>)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                            title = rx.Match(page).Value.Trim();

                            // If the title is empty or just repeats the input, falls back to the
                            // text after a "&copy;" or "&#169;" entity, up to the next '<'.
                            if (title.IsNullOrEmpty() || title.Equals(url, StringComparison.CurrentCultureIgnoreCase))
                            {
                                Match m = Regex.Match(page, @"(?:copy;|&\#169;)\s*(.*?)\s*\<", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                                if (m != null)
                                {
                                    title = m.Value.Trim();
                                }
                            }
                            webTitle.Title = title;
                            webTitle.UpdateTime = DateTime.UtcNow;
                        }
                        webClient.CancelAsync();
                        _log.DebugFormat("Domain: {0}, Address: {1}, Title: {2}", url, url2, title);
                        return title;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception is logged and the caller gets null.
                _log.Error("Error", exc);
            }
            return null;
        }

        private static void OnDownloadAsyncComplete(object sender, DownloadStringCompletedEventArgs e)
        {
        }

        public static string GetCompanyName(string domainName)
        {
            string title;
            return GetCompanyName(domainName, out title);
        }
        public static string GetCompanyName(string domainName, out string title)
        {
            title = GetWebPageTitle(domainName);
            if (title == null)
            {
                // Only for names with two or more dots, such as "shop.example.com": the first
                // label is dropped and "example.com" is fetched.
                var cnt = domainName.Count(c => c == '.');
                if (cnt > 1)
                {
                    var i = domainName.IndexOf('.');
                    domainName = domainName.Substring(i + 1);
                    title = GetWebPageTitle(domainName);
                }
            }
            // Receives the shortened domain if the retry above happened.
            return GetCompanyName(domainName, title);
        }

        /// <summary>
        /// Returns lower-case words of the title, or null when the domain is shorter than 2
        /// characters, the title is empty, or nothing matches.
        /// </summary>
        private static string GetCompanyName(string domain, string title)
        {
            if (string.IsNullOrEmpty(domain) || domain.Length < 2 || string.IsNullOrEmpty(title))
            {
                return null;
            }
            title = title.ToLower();
            domain = domain.ToLower();
            var parts = title.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
            int curI = -1;
            var first = true;
            // curI holds the index of the previous dot. The first flag makes the body run once,
            // even though curI starts at -1. Each pass tests one dot-separated label. The final
            // pass, with no dot left, tests the whole domain string instead of its last label.
            while (curI != -1 || first)
            {
                first = false;
                var part = domain;
                var nextCurI = domain.IndexOf('.', curI + 1);
                if (nextCurI != -1)
                {
                    part = part.Substring(curI + 1, nextCurI - (curI + 1));
                }
                curI = nextCurI;
                int curLength = 0;
                int firstPartI = -1;
                int lastPartI = -1;
                // Collects consecutive words that appear in the label at the running offset,
                // starting at offset 0. A word that fails resets the offset to 0. Example: title
                // "Acme Corp - Home" and domain "acme.com" give parts acme, corp, home. "acme"
                // fills label "acme" at once, so the result is "acme".
                for (int i = 0; i < parts.Length; i++)
                {
                    // Trims punctuation in place, so the returned words come without it.
                    var curString = (parts[i] = parts[i].Trim(new[] { '.', ',', ':', ';', '*', '"', '\'', '~', '!', '@', '#', '$', '%', '^', '&', '(', ')', '-' }));
                    if (part.IndexOf(curString, curLength, StringComparison.CurrentCultureIgnoreCase) == curLength)
                    {
                        if (curLength == 0)
                        {
                            firstPartI = i;
                        }
                        curLength += curString.Length;
                        lastPartI = i;
                        if (curLength == part.Length)
                        {
                            break;
                        }
                    }
                    else
                    {
                        curLength = 0;
                    }
                }
                if (firstPartI != -1)
                {
                    string ret = string.Join(" ", parts, firstPartI, lastPartI - firstPartI + 1);
                    // A match that equals the whole domain is rejected, and the search moves to
                    // the next label.
                    if (!ret.Equals(domain, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return ret;
                    }
                }
            }
            return null;
        }
    }
}
