/*
 * Fake implements any interface through a RealProxy: every call is routed to Invoke, which returns
 * the answer function's result for the member name. Until polls a condition for about ten seconds
 * and then asserts it. DatabaseTests cover the add/find/remove life of online-file records,
 * SocialDbCache writes that land later and so are polled with Until, and SqliteDbHandlersPool's
 * reuse and closing of handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using SolvaTra.Common.DbHandler;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.FeedItems;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.SolvaTraCache;
using Xunit;

namespace SolvaTra.Tests
{
    /// <summary>An interface answered by a function of the member name (test input only).</summary>
    public sealed class Fake : RealProxy
    {
        /// <summary>
        /// The answer sees only the member name; property getters arrive as get_ followed by the
        /// property name.
        /// </summary>
        private readonly Func<string, object> _answer;
        private Fake(Type type, Func<string, object> answer) : base(type) { _answer = answer; }
        /// <summary>
        /// GetTransparentProxy casts only to an interface or a MarshalByRefObject type, so T is an
        /// interface here.
        /// </summary>
        public static T Of<T>(Func<string, object> answer) => (T)new Fake(typeof(T), answer).GetTransparentProxy();
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // No out or ref values are returned (null array, count 0), and the result must be
            // assignable to the member's return type.
            return new ReturnMessage(_answer(call.MethodName), null, 0, call.LogicalCallContext, call);
        }

        public static void Until(Func<bool> condition)
        {
            // At most 200 tries 50 ms apart, about 10 s. The final Assert evaluates the condition
            // again, so a timeout fails the test.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }
    }

    [Collection("Environment")]
    public class DatabaseTests
    {
        [Fact]
        public void OnlineFilesAreRecordedFoundAndRemoved()
        {
            // The unique folder name also serves as the file's UniqueId, so records from other
            // runs never match.
            string dir = Path.Combine(Path.GetTempPath(), "onl" + Guid.NewGuid().ToString("N"));
            string path = Path.Combine(Directory.CreateDirectory(dir).FullName, "a.docx");
            File.WriteAllText(path, "x");
            // The Fake answers every member with "prov", which is then stored as
            // ServiceProviderId.
            var meta = new SolvaTraFileMetadata(Fake.Of<ISolvaTraServiceProvider>(m => "prov")) { UniqueId = dir, UpdateToken = "t1" };

            int id = OnlineFilesDbHandler.AddFile(meta, path);
            var file = OnlineFilesDbHandler.GetFile(id);
            Assert.Equal(new object[] { dir, "prov", "t1", path }, new object[] { file.FileId, file.ServiceProviderId, file.FileUpdateToken, file.LocalFilePath });
            // Stored modification times are compared with a one-second tolerance.
            Assert.Equal(File.GetLastWriteTime(path), file.LocalFileModificationTime, TimeSpan.FromSeconds(1));

            // A second download of the same path replaces the record.
            int id2 = OnlineFilesDbHandler.AddFile(meta, path);
            // The second add gets a larger id, and the record under the first id is gone.
            Assert.True(id2 > id);
            Assert.Null(OnlineFilesDbHandler.GetFile(id));
            Assert.Equal(new[] { id2 }, OnlineFilesDbHandler.GetFiles(meta).Select(f => f.Id));
            // The second argument excludes that record id. The first id no longer exists, so id2
            // is returned; passing id2 leaves nothing.
            Assert.Equal(new[] { id2 }, OnlineFilesDbHandler.GetFiles(dir, id).Select(f => f.Id));
            Assert.Empty(OnlineFilesDbHandler.GetFiles(dir, id2));
            // A path with no file on disk is not recorded and gives -1.
            Assert.Equal(-1, OnlineFilesDbHandler.AddFile(meta, path + ".missing"));

            OnlineFilesDbHandler.RemoveFile(OnlineFilesDbHandler.GetFile(id2));
            Assert.Empty(OnlineFilesDbHandler.GetFiles(meta));
        }

        [Fact]
        public void SocialContactsSummariesAndFeedsAreCached()
        {
            string email = Guid.NewGuid().ToString("N") + "@example.org";
            // Seeds the SocialContact row with the same email, name 'Ann' and type 'P' that the
            // later calls use.
            new DBCache().NonQuery("INSERT INTO SocialContact (Email, Name, Type) VALUES (@e, 'Ann', 'P')", new Dictionary<string, object> { { "@e", email } });
            var contact = new SolvaTraSocialContact { ProviderName = "P", SocialId = "s1", SocialUserName = "ann", Email = email, DisplayName = "Ann", Title = "CEO", PhoneNumber = "42" };
            contact.AdditionalProperties["Location"] = "Paris";
            string socialId = null;
            bool active = false;

            // The last argument marks the connection active. The write completes later, hence the
            // polling below.
            SocialDbCache.CacheSocialContactInDb(contact, email, "Ann", "P", true);
            Fake.Until(() => SocialDbCache.GetSocialContact(email, "Ann", "P", TimeSpan.FromHours(1), out socialId, out active) != null);
            Assert.Equal(new object[] { "s1", true }, new object[] { socialId, active });
            // An inactive result does not replace an active connection; a stale entry gives null.
            SocialDbCache.CacheSocialContactInDb(new SolvaTraSocialContact { SocialId = "s2" }, email, "Ann", "P");
            // This write is not polled; the sleep gives it time to land. A maximum age of zero
            // makes the entry stale, so null is returned, but socialId still reads "s1".
            Thread.Sleep(500);
            Assert.Null(SocialDbCache.GetSocialContact(email, "Ann", "P", TimeSpan.Zero, out socialId, out active));
            Assert.Equal("s1", socialId);

            SocialDbCache.CacheSocialContactSommary(contact);
            // Summaries are also written later and are polled the same way.
            Fake.Until(() => SocialDbCache.GetSocialContactSummary(email, "Ann") != null);
            var summary = SocialDbCache.GetSocialContactSummary(email, "Ann");
            Assert.Equal(new[] { "CEO", "42", "Paris" }, new[] { summary.Title, summary.PhoneNumber, summary.AdditionalProperties["Location"] });

            // Before anything is cached the result is null; after caching an empty array it is an
            // empty list.
            Assert.Null(SocialDbCache.GetFeedItems("P", email));
            Assert.True(SocialDbCache.CacheFeedItems(new SolvaTraFeedItem[0], "P", email));
            Assert.Empty(SocialDbCache.GetFeedItems("P", email));
            Assert.Equal("s1", SocialDbCache.GetSocialContacts(new SolvaTraEmailSender(email, "Ann")).Single().SocialId);
        }

        [Fact]
        public void PoolReusesOpenHandlersUntilPoolingIsOff()
        {
            // The pool holds at most one idle handler, and each new handler uses the global
            // connection.
            var pool = new SqliteDbHandlersPool<DBCache>(() => new DBCache { UseGlobalConnection = true }, 1);
            DBCache first, kept;
            // Disposing the wrapper returns the handler to the pool.
            using (var pooled = pool.GetHandler())
            {
                first = pooled.DbHandler;
                Assert.Equal(1L, first.Scalar("SELECT 1"));
            }

            // Beyond the pool size a returned handler is closed; with pooling off all are.
            using (var again = pool.GetHandler())
            using (var second = pool.GetHandler())
            {
                // The pooled handler is reused, and the pool is then empty, so the second request
                // builds a new one.
                Assert.Same(first, again.DbHandler);
                kept = second.DbHandler;
                Assert.NotSame(first, kept);
                kept.Scalar("SELECT 1");
            }

            // The nested usings dispose second first, which fills the single slot with kept, and
            // then again, so first is beyond the pool size and closed.
            Assert.Equal(System.Data.ConnectionState.Closed, first.ConnectionState);
            Assert.Equal(System.Data.ConnectionState.Open, kept.ConnectionState);
            // Turning pooling off closes the idle handler, and the next request gets a new
            // instance.
            pool.SetPoolingState(false);
            Assert.Equal(System.Data.ConnectionState.Closed, kept.ConnectionState);
            using (var after = pool.GetHandler())
            {
                Assert.NotSame(kept, after.DbHandler);
            }
        }
    }
}
