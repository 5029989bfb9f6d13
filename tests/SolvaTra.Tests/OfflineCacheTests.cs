/*
 * Checks the shared caching manager and the XML structure handler against a fake storage account.
 * The fake is a RealProxy whose transparent proxy serves the provider interface. It is registered
 * with ServiceProviderFactory once for the class, and the static constructor starts the cache's
 * monitor. All tests go through the same SolvaTraCachingManager.Instance and remove the files they
 * stored in finally blocks. Some tests give a CacheStructureXmlHandler its own temp folder. The
 * tests cover working copy against baseline, the structure after a restart, list merging,
 * eviction, the server status events with upload of flagged files, and the merge form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Windows.Forms;
using SolvaTra.Common.Config;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Offline;
using SolvaTra.Common.Utilities;
using Xunit;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public class OfflineCacheTests
    {
        /// <summary>
        /// Test double of a storage account: it answers the members the cache calls and records
        /// uploads; the server's metadata of every file is ServerCopy.
        /// </summary>
        private sealed class FakeProvider : RealProxy, IOfflineObjectsFactory
        {
            /// <summary>
            /// A prefix plus a new GUID gives an id no earlier run has left in the cache.
            /// </summary>
            public readonly string Id = "offl" + Guid.NewGuid().ToString("N");
            /// <summary>
            /// Locked on each add, because UpdateFile can come from the cache's own thread while
            /// the status test reads the list.
            /// </summary>
            public readonly List<string> Uploads = new List<string>();
            /// <summary>
            /// Null unless a test sets it, so the server's metadata lookup then returns null.
            /// </summary>
            public SolvaTraFileMetadata ServerCopy;
            public readonly ISolvaTraServiceProvider P;

            public FakeProvider() : base(typeof(ISolvaTraServiceProvider))
            {
                // Every call made on this proxy object goes through Invoke below, which answers it
                // by method name.
                P = (ISolvaTraServiceProvider)GetTransparentProxy();
                // Registered so that the cache can find this account when it is given the
                // account's id.
                ServiceProviderFactory.AddProviderInstance(P);
            }

            public SolvaTraFolder CreateFolder(ISolvaTraServiceProvider p) => new SolvaTraFolder(p);
            public SolvaTraFileMetadata CreateFileMetadata(ISolvaTraServiceProvider p) => new SolvaTraFileMetadata(p);
            public SolvaTraWorkspace CreateWorkspace(ISolvaTraServiceProvider p) => new SolvaTraWorkspace(p);

            /// <summary>
            /// Members not listed in the switch get a null result.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                switch (call.MethodName)
                {
                    case "get_UniqueId": result = Id; break;
                    // The cache builds folders, files and workspaces through the factory methods
                    // above, which tie them to the proxy.
                    case "get_OfflineObjectsFactory": result = this; break;
                    case "get_CurrentApplication": result = OfficeApplicationType.Word; break;
                    case "IsOnline": result = true; break;
                    // The proxy counts as equal only to itself.
                    case "Equals": result = ReferenceEquals(P, call.Args[0]); break;
                    case "GetFileUpdate":
                    case "GetFileMetadata": result = ServerCopy; break;
                    case "UpdateFile":
                        // The second argument is the local path; its text is read at call time and
                        // recorded as the upload.
                        lock (Uploads) Uploads.Add(File.ReadAllText((string)call.Args[1]));
                        // Returns the metadata it was given as the updated file.
                        result = call.Args[0];
                        break;
                }

                // Returns the result to the caller with no out arguments.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private static readonly FakeProvider Provider = new FakeProvider();
        private static readonly ISolvaTraCachingManager Cache = SolvaTraCachingManager.Instance;

        static OfflineCacheTests()
        {
            Cache.StartMonitor();
        }

        /// <summary>
        /// Builds a folder of the fake account named "Folder " plus its id, with the given
        /// sub-folders.
        /// </summary>
        private static SolvaTraFolder Folder(string id, params SolvaTraFolder[] children)
        {
            var folder = new SolvaTraFolder(id, Provider.P) { Name = "Folder " + id };
            folder.Folders.AddRange(children);
            return folder;
        }

        /// <summary>Stores a new file with this content (and baseline) under the folder.</summary>
        private static SolvaTraFileMetadata Store(string content, SolvaTraFolder parent)
        {
            // UpdateToken "t1" is the version the cache keeps for this file; a server copy with
            // another token, as in the merge test, counts as changed.
            var file = new SolvaTraFileMetadata(Provider.P) { UniqueId = Guid.NewGuid().ToString("N"), Name = "report.docx", Uri = "http://files/report", UpdateToken = "t1", Parent = parent, ParentId = parent.UniqueId };
            string local = TempFileHandler.GetTempFilePath(".docx");
            File.WriteAllText(local, content);
            // With true the content becomes the baseline as well; a later store with false changes
            // only the working copy.
            Cache.StoreFile(file, local, true);
            return file;
        }

        private static string CachedContent(SolvaTraFileMetadata file)
        {
            // The lookup uses new metadata holding only the id and name, so the cache finds the
            // file by id, not by instance; null means the file is no longer cached.
            SolvaTraFile copy = Cache.GetFile(new SolvaTraFileMetadata(Provider.P) { UniqueId = file.UniqueId, Name = file.Name });
            return copy == null ? null : File.ReadAllText(copy.LocalFilePath);
        }

        [Fact]
        public void StoredFile_ComesBackWithBaselineAndFlags_AndStructureSurvivesRestart()
        {
            var reports = Folder("reports");
            var workspace = new SolvaTraWorkspace(Provider.P) { UniqueId = "team", Name = "Team" };
            workspace.Children.Add(new SolvaTraWorkspace(Provider.P) { UniqueId = "sub", Name = "Sub" });
            Cache.SetWorkspaceStructure(new List<SolvaTraWorkspace> { workspace }, Provider.Id);
            Cache.SetFolderStructure(new List<SolvaTraFolder> { Folder("docs", reports) }, Provider.Id);
            SolvaTraFileMetadata file = Store("first", reports);
            try
            {
                string local = TempFileHandler.GetTempFilePath(".docx");
                File.WriteAllText(local, "second");
                // Stored with false: the working copy becomes "second" while the baseline stays
                // "first".
                Cache.StoreFile(file, local, false);
                Cache.FlagFile(file, true);
                Cache.MarkPermanent(file, true);

                Assert.Equal("second", CachedContent(file));
                Assert.Equal("first", File.ReadAllText(Cache.GetBaselinePath(file)));
                Assert.True(Cache.IsFileFlagged(file) && Cache.IsFileMarkedPermanent(file));
                Assert.Contains(Cache.GetFlaggedFiles(), f => f.UniqueId == file.UniqueId);

                // A restart: a new handler reads the cache's XML files again.
                var restarted = new CacheStructureXmlHandler(Path.Combine(CommonUtilities.AppDataPath, ".solvatra_metadata"));
                SolvaTraWorkspace team = restarted.GetWorkspaceStructure(Provider.Id).Single();
                Assert.Equal("Team/Sub", team.Name + "/" + team.Children.Single().Name);
                SolvaTraFolder docs = restarted.GetFolderStructure(Provider.Id, null).Single(f => f.UniqueId == "docs");
                Assert.Equal("Folder docs/Folder reports", docs.Name + "/" + docs.Folders.Single().Name);
                // The file stored under the reports folder appears in the reloaded structure as
                // that folder's only file.
                Assert.Equal(file.UniqueId, docs.Folders[0].Files.Single().UniqueId);
                // The handler keys flags by UniqueIdWithProviderId, not by the plain id.
                Assert.True(restarted.IsFileFlagged(file.UniqueIdWithProviderId) && restarted.IsFileMarkedAsPermanent(file.UniqueIdWithProviderId));
            }
            finally
            {
                Cache.RemoveFile(file);
            }
        }

        [Fact]
        public void Handler_StoresAFileGivenOnlyItsFolder_AndRemovesAProvidersFiles()
        {
            // A fresh temp folder gives a handler that starts empty and does not touch the shared
            // cache.
            var handler = new CacheStructureXmlHandler(Path.Combine(Path.GetTempPath(), "cache-" + Guid.NewGuid().ToString("N")));
            // An uploaded file comes with its folder only.
            handler.StoreFile(new SolvaTraFileMetadata(Provider.P) { UniqueId = "uploaded", Name = "u.docx", Uri = "http://files/u", UpdateToken = "t1", OfflineUri = "/cache/u", Parent = Folder("docs") });
            Assert.Equal("uploaded", handler.GetFolderStructure(Provider.Id, null).Single().Files.Single().UniqueId);

            // Drops the account's files but keeps its folders, so the check asserts that no folder
            // holds a file.
            handler.RemoveAllFilesFromFolderStructureByProviderId(Provider.Id);
            Assert.DoesNotContain(handler.GetFolderStructure(Provider.Id, null), f => f.Files.Count > 0);
        }

        [Fact]
        public void Handler_MergesListsThatDropAnEntry_AndFindsACachedFileUnderAFolder()
        {
            var handler = new CacheStructureXmlHandler(Path.Combine(Path.GetTempPath(), "cache-" + Guid.NewGuid().ToString("N")));
            Func<string[], List<SolvaTraWorkspace>> workspaces = ids => ids.Select(id => new SolvaTraWorkspace(Provider.P) { UniqueId = id, Name = id }).ToList();
            handler.MergeWorkspaceStructure(workspaces(new[] { "a", "b", "c" }), Provider.Id);
            // The second list leaves out "a", and the merge removes it instead of keeping it.
            handler.MergeWorkspaceStructure(workspaces(new[] { "b", "c" }), Provider.Id);
            Assert.Equal(new[] { "b", "c" }, handler.GetWorkspaceStructure(Provider.Id).Select(w => w.UniqueId));

            // The first cached folder is empty and gone from the list; the next one's sub-folder was renamed.
            handler.MergeFolderStructure(new List<SolvaTraFolder> { Folder("x"), Folder("y", Folder("y1")), Folder("z") }, Provider.Id, null);
            var renamed = Folder("y1");
            renamed.Name = "Renamed";
            // Merging the second list drops x, renames y1 to "Renamed" and keeps z with no
            // sub-folders, which gives "Folder y/Renamed" and "Folder z/".
            handler.MergeFolderStructure(new List<SolvaTraFolder> { Folder("y", renamed), Folder("z") }, Provider.Id, null);
            Assert.Equal(new[] { "Folder y/Renamed", "Folder z/" }, handler.GetFolderStructure(Provider.Id, null).Select(f => f.Name + "/" + string.Join(",", f.Folders.Select(s => s.Name))));

            handler.StoreFile(new SolvaTraFileMetadata(Provider.P) { UniqueId = "kept", Name = "k.docx", Uri = "http://files/k", UpdateToken = "t1", OfflineUri = "/cache/k.docx", Parent = renamed });
            // The file sits in y's renamed sub-folder, so the search looks below direct children;
            // z holds nothing.
            Assert.True(handler.IsFileUnderObject("y", Provider.Id));
            Assert.False(handler.IsFileUnderObject("z", Provider.Id));
        }

        [Fact]
        public void StoringPastMaxNumberOfFiles_EvictsTheOldestNotPermanentFile()
        {
            var folder = Folder("evict");
            // Room for one file. Trace: kept (made permanent), then oldest, then kept again, then
            // newest. Each store past the limit evicts the oldest file that is not permanent.
            // Oldest goes, so the contents read "kept again", null, "newest".
            Cache.MaxNumberOfFilesInCache = 1;
            var files = new List<SolvaTraFileMetadata>();
            try
            {
                files.Add(Store("kept", folder));
                Cache.MarkPermanent(files[0], true);
                files.Add(Store("oldest", folder));
                // Saving a cached file again, with the metadata the cache gives back, keeps it permanent.
                string local = TempFileHandler.GetTempFilePath(".docx");
                File.WriteAllText(local, "kept again");
                Cache.StoreFile(Cache.GetOfflineFileMetadata(files[0].UniqueIdWithProviderId), local, false);
                files.Add(Store("newest", folder));

                Assert.Equal(new[] { "kept again", null, "newest" }, files.Select(CachedContent));
                Assert.True(Cache.IsFileMarkedPermanent(files[0]));
                SolvaTraFolder cached = Cache.GetFolderStructure(Provider.Id, null).Single(f => f.UniqueId == "evict");
                // The cached folder lists the kept and newest files; the null-safe read lets an
                // empty entry fail the comparison instead of throwing.
                Assert.Equal(new[] { files[0], files[2] }.Select(f => f.UniqueId).OrderBy(id => id), cached.Files.Select(f => f?.UniqueId).OrderBy(id => id));
            }
            finally
            {
                // Resetting the setting undoes the limit set through the property above.
                ConfigManager.SetSetting(ConfigManager.SettingName.MaxNumberOfFilesInCache, null);
                files.ForEach(Cache.RemoveFile);
            }
        }

        [Fact]
        public void ServerStatusChange_RaisesEvents_AndBackOnlineUploadsFlaggedFiles()
        {
            // The cache reads Offline while this file exists in the app data folder and Online
            // after it is deleted.
            string offlineFlag = Path.Combine(CommonUtilities.AppDataPath, "OfflineModeForcedOn.flag");
            var seen = new List<string>();
            // Reads CurrentStatus inside StatusChanged; the expected "Online>Offline" shows the
            // event fires before the status is updated.
            EventHandler<StatusEventArgs> before = (s, e) => { lock (seen) seen.Add(Cache.CurrentStatus + ">" + e.ServerStatus); };
            EventHandler<StatusEventArgs> after = (s, e) => { lock (seen) seen.Add("now " + Cache.CurrentStatus); };
            SolvaTraFileMetadata file = null;
            try
            {
                // Starts from Online before subscribing, so the recorded events come only from the
                // two changes below.
                Cache.CheckServerStatusNow();
                Assert.Equal(ServerStatuses.Online, Cache.CurrentStatus);
                Cache.StatusChanged += before;
                Cache.AfterStatusChanged += after;
                File.WriteAllText(offlineFlag, "");
                Cache.CheckServerStatusNow();
                // Stored and flagged while offline; going back online uploads flagged files on the
                // cache's own thread.
                file = Store("edited offline", Folder("status"));
                Cache.FlagFile(file, true);
                File.Delete(offlineFlag);
                Cache.CheckServerStatusNow();

                ServerStatuses on = ServerStatuses.Online, off = ServerStatuses.Offline;
                Assert.Equal(new[] { on + ">" + off, "now " + off, off + ">" + on, "now " + on }, seen);
                // Polls up to 100 times at 50 ms, 5 seconds in all, for that upload.
                for (int i = 0; i < 100 && !Provider.Uploads.Contains("edited offline"); i++)
                {
                    Thread.Sleep(50);
                }

                Assert.Contains("edited offline", Provider.Uploads);
            }
            finally
            {
                Cache.StatusChanged -= before;
                Cache.AfterStatusChanged -= after;
                File.Delete(offlineFlag);
                if (file != null) Cache.RemoveFile(file);
            }
        }

        [Fact]
        public void MergeForm_ShowsARowPerConflict_KeepMineUploadsAndUnflags_MergeButtonCloses()
        {
            SolvaTraFileMetadata file = Store("my offline edit", Folder("merge"));
            // The server copy has token "t2" against the stored "t1", so the flagged file shows as
            // a conflict.
            Provider.ServerCopy = new SolvaTraFileMetadata(Provider.P) { UniqueId = file.UniqueId, Name = file.Name, UpdateToken = "t2", UpdatedTime = new DateTime(2024, 5, 1) };
            try
            {
                Cache.FlagFile(file, true);
                using (var form = new MergeOfflineFilesForm())
                using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    MergeOfflineFileUserControl[] rows = null;
                    // The tick has to run during RefreshFiles, which shows the form until it is
                    // closed, so it needs the form's message loop.
                    timer.Tick += (s, e) =>
                    {
                        // Stopped first so the clicks run once.
                        timer.Stop();
                        try
                        {
                            rows = form.Controls.Find("panel2", true)[0].Controls.OfType<MergeOfflineFileUserControl>().ToArray();
                            rows[0].Controls.OfType<Button>().First(b => b.Text == "Keep mine").PerformClick();
                            ((Button)form.Controls.Find("mergeFileButton", true)[0]).PerformClick();
                        }
                        finally
                        {
                            // Closed even when a control lookup or click throws, so RefreshFiles
                            // returns and the asserts can report.
                            form.Close();
                        }
                    };
                    timer.Start();
                    form.RefreshFiles(Cache.GetFlaggedFiles());

                    // One row per flagged conflict, and it is for this file.
                    Assert.Equal(file.UniqueId, rows.Single().OfflineFile.UniqueId);
                    Assert.Contains(rows[0].Controls.OfType<Label>(), l => l.Text == "Done: Keep mine");
                    Assert.False(form.Visible);
                }

                // "Keep mine" uploaded the local content and removed the file's flag.
                Assert.Contains("my offline edit", Provider.Uploads);
                Assert.False(Cache.IsFileFlagged(file));
            }
            finally
            {
                // Back to null so that other tests' server lookups find no copy.
                Provider.ServerCopy = null;
                Cache.RemoveFile(file);
            }
        }
    }
}
