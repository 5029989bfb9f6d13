/*
 * Runs the VelnoDor provider end to end against a local server process that each test instance
 * starts on a free loopback port, with two accounts and its own temporary data directory, and
 * points the provider's ServiceUrl setting at it. Tests sign in through the credentials validator
 * and AddAccount, then work with workspaces, files, versions, locks, comments, subscribers, search
 * and the offline cache, or load the add-in module into a Word or PowerPoint host and drive its
 * ribbon buttons and dialogs with WinForms timers. The state they share is process-wide: the
 * providers registered in ServiceProviderFactory, the provider's Settings.Default and the caching
 * manager singleton. The constructor must start the server and set ServiceUrl before any sign-in,
 * and Dispose removes the VelnoDor providers, stops the server and deletes the data directory.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using SolvaTra.Common.Config;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Core;
using Solvatra.Providers.ServiceProviders.VelnoDor;
using Xunit;

namespace SolvaTra.Tests
{
    /// <summary>
    /// The VelnoDor provider (001) against the VelnoDor server stand-in (stubs/VelnoDorServer),
    /// reached through the provider's ServiceUrl setting.
    /// </summary>
    [Collection("Environment")]
    public class VelnoDorTests : IDisposable
    {
        /// <summary>
        /// Server process owned by this test instance, started in the constructor and killed in
        /// Dispose.
        /// </summary>
        private readonly Process server;
        /// <summary>
        /// Unique per instance because of the GUID in "N" form, so each test has its own server
        /// data and local scratch files, and Dispose can delete the whole tree recursively.
        /// </summary>
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "velnodor-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Set-up order matters: clear the providers, reserve a port, start the server, wait for
        /// its first output line, and only then set ServiceUrl, since the URL needs the port.
        /// </summary>
        public VelnoDorTests()
        {
            // Each test starts with none of the providers earlier tests left registered.
            foreach (var provider in ServiceProviderFactory.GetAllProviderInstances())
                ServiceProviderFactory.RemoveProviderInstance(provider);
            // Binding to port 0 makes the OS choose a free port; the listener is stopped at once
            // so the server process can bind that same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(RepoPaths.Root, "stubs", "VelnoDorServer", "bin", "Debug", "net48", "VelnoDorServer.exe");
            // Arguments are the executable, the port, the data directory, and one
            // "user:password:display name" entry per account; each is quoted because the display
            // names contain spaces.
            server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\" \"ann:pw1:Ann Lee\" \"bob:pw2:Bob Ray\"", exe, port, dataDir))
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server writes its first line, which serves as the readiness signal;
            // the text itself is not used.
            server.StandardOutput.ReadLine();
            // The server writes a line per call; they are drained so it never blocks on a full pipe.
            server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            // Reaches the provider's Settings.Default through reflection, so later sign-ins and
            // calls go to this server.
            Setting("ServiceUrl", "http://127.0.0.1:" + port);
        }

        /// <summary>
        /// Only VelnoDor providers are removed here; the server is killed and awaited before the
        /// directory is deleted, so its process is gone before the tree is removed.
        /// </summary>
        public void Dispose()
        {
            foreach (var provider in ServiceProviderFactory.GetAllProviderInstances().OfType<VelnoDorServiceProvider>())
                ServiceProviderFactory.RemoveProviderInstance(provider);
            server.Kill();
            server.WaitForExit();
            Directory.Delete(dataDir, true);
        }

        /// <summary>
        /// Signs a user in as the add-in would: the credential is validated first, by reference, so
        /// AddAccount receives it with the display name the validator writes into UserName, and the
        /// account gets a fresh random UniqueId so two sign-ins never share one. The returned
        /// provider is registered with ServiceProviderFactory, as the workspace test checks.
        /// </summary>
        private static VelnoDorServiceProvider SignIn(string user, string password)
        {
            var credential = new NetworkCredential(user, password);
            new VelnoDorCredentialsValidator().ValidateCredentials(ref credential);
            var account = new AccountSettings(AccountType.Jive) { UniqueId = "velnodor-" + Guid.NewGuid().ToString("N"), UserName = user, ServiceProvider = "VelnoDor" };
            return VelnoDorServiceProvider.AddAccount(account, credential);
        }

        [Fact]
        public void SignIn_ValidCredentialsGiveTokensAndUserName_WrongPasswordRefused()
        {
            // On success ValidateCredentials rewrites the credential's UserName from the login
            // name to the display name the server holds for that account.
            var credential = new NetworkCredential("ann", "pw1");
            new VelnoDorCredentialsValidator().ValidateCredentials(ref credential);
            Assert.Equal("Ann Lee", credential.UserName);

            var wrong = new NetworkCredential("ann", "nope");
            // A wrong password surfaces as SolvaTraException, whose message carries the server's
            // refusal text.
            var ex = Assert.Throws<SolvaTra.Common.Exceptions.SolvaTraException>(() => new VelnoDorCredentialsValidator().ValidateCredentials(ref wrong));
            Assert.Contains("Invalid username or password", ex.Message);
        }

        [Fact]
        public void Workspaces_FoldersAndFiles_UploadDownloadUpdate()
        {
            // Signing in registers the returned provider instance in the factory, which is what
            // lets the add-in tests find it.
            var ann = SignIn("ann", "pw1");
            Assert.Contains(ann, ServiceProviderFactory.GetAllProviderInstances());
            var shared = ann.GetWorkspaceList().Single(w => w.Name == "Shared");
            var folder = ann.CreateFolder("Reports", shared);
            var sub = ann.CreateFolder("2026", folder);
            // GetFoldersList returns nested folders: the Reports entry at the workspace level
            // carries its 2026 child in Folders.
            Assert.Equal(new[] { "2026" }, ann.GetFoldersList(shared).Single(f => f.Name == "Reports").Folders.Select(f => f.Name));

            string local = Path.Combine(dataDir, "plan.docx");
            File.WriteAllText(local, "first");
            // GetFile downloads the server copy to LocalFilePath, so the read checks the server
            // content rather than the local source file.
            var file = ann.UploadFile(local, "plan.docx", sub, false);
            Assert.Equal(new[] { "plan.docx" }, ann.GetFilesList(sub).Select(f => f.Name));
            Assert.Equal("first", File.ReadAllText(ann.GetFile(file).LocalFilePath));

            // Bob, a member of the same workspace, updates it; Ann sees the new version.
            var bob = SignIn("bob", "pw2");
            File.WriteAllText(local, "second");
            // The token reads "2" after the upload and this one update from another workspace
            // member.
            var updated = bob.UpdateFile(bob.GetFilesList(sub).Single(), local, true);
            Assert.Equal("2", updated.UpdateToken);
            // Asked with the token from her upload, GetFileUpdate returns an update because the
            // server now holds a newer version.
            Assert.NotNull(ann.GetFileUpdate(file, file.UpdateToken));
            Assert.Equal("second", File.ReadAllText(ann.GetFile(file).LocalFilePath));
            // Ann's copy is stale: unless told to overwrite, her update is refused and Bob's stays.
            File.WriteAllText(local, "stale");
            // The file object still carries the token from the upload, so the server sees a
            // conflict and the provider throws SolvaTraFileUpdateException.
            Assert.Throws<SolvaTra.Common.Exceptions.SolvaTraFileUpdateException>(() => ann.UpdateFile(file, local, false));
            Assert.Equal("second", File.ReadAllText(ann.GetFile(file).LocalFilePath));

            // Deleting Reports also removes its nested 2026 folder from the workspace listing,
            // since only the workspace level is checked afterwards.
            ann.DeleteFile(file, false);
            Assert.Empty(ann.GetFilesList(sub));
            ann.DeleteFolder(folder);
            Assert.DoesNotContain(ann.GetFoldersList(shared), f => f.Name == "Reports");
        }

        [Fact]
        public void Search_FindsTheFilesNamedWithTheWholeTerm()
        {
            var ann = SignIn("ann", "pw1");
            var folder = ann.CreateFolder("Notes", ann.GetWorkspaceList().Single(w => w.Name == "Shared"));
            string local = Path.Combine(dataDir, "note.docx");
            File.WriteAllText(local, "x");
            // The same content is stored under two names; "a.docx" matches the single letter but
            // not the term "a&b", so the result shows the ampersand reaches the server as part of
            // one search term.
            ann.UploadFile(local, "a&b.docx", folder, false);
            ann.UploadFile(local, "a.docx", folder, false);
            // Exactly one name may come back: a split of the term at the ampersand would also
            // return "a.docx".
            Assert.Equal(new[] { "a&b.docx" }, ann.Search("a&b").Select(f => f.Name));
        }

        [Fact]
        public void Locks_Comments_Subscribers_Favorites()
        {
            var ann = SignIn("ann", "pw1");
            var bob = SignIn("bob", "pw2");
            var shared = ann.GetWorkspaceList().Single(w => w.Name == "Shared");
            string local = Path.Combine(dataDir, "sheet.xlsx");
            File.WriteAllText(local, "x");
            var file = ann.UploadFile(local, "sheet.xlsx", ann.CreateFolder("Team", shared), false);

            // Taking the lock as bob makes his user id visible to ann as the only editor;
            // releasing the shared lock empties that list again.
            VelnoDorLockManager.LockFile(bob, file);
            Assert.Equal(new[] { bob.CurrentUserId }, ann.GetEditorIds(file));
            bob.ReleaseSharedLock(file);
            Assert.Empty(ann.GetEditorIds(file));

            // Markup and an entity in the text come back unchanged for the other user, so comment
            // text is stored and returned as given.
            ann.AddComment(file, "Looks <b>good</b> &amp; done", true);
            var comments = bob.GetComments(file);
            Assert.Equal("Looks <b>good</b> &amp; done", comments.Single().Text);
            Assert.Equal("Ann Lee", comments.Single().User.Name);

            // The uploader starts as the file's only subscriber.
            Assert.Equal(new[] { "Ann Lee" }, ann.GetSubscribers(file).Select(c => c.Name));
            // Adds bob and removes nobody (empty second array); collaborators are then listed
            // uploader first.
            ann.SetSubscribers(file, new[] { bob.CurrentUserId }, new string[0]);
            Assert.Equal(new[] { "Ann Lee", "Bob Ray" }, ann.GetFileCollaborators(file).Select(c => c.Contact.Name));
            // The Shared workspace has exactly the two accounts the server was started with.
            Assert.Equal(2, ann.GetSpaceMembers(shared.UniqueId).Length);

            ann.AddToFavorites(file);
            // A null folder lists the signed-in user's favorites, which are per user: bob's list
            // stays empty.
            Assert.Equal(new[] { "sheet.xlsx" }, ann.GetFilesList(null).Select(f => f.Name));
            Assert.Empty(bob.GetFilesList(null));
        }

        [Fact]
        public void CoEditing_OpenDocumentKeepsSharedLockReportsEditorsAndReleasesOnClose()
        {
            // Shortens the lock manager's polling interval so a new editor is noticed well within
            // the 10-second wait below.
            Setting("CheckEditorsInterval", TimeSpan.FromMilliseconds(300));
            var ann = SignIn("ann", "pw1");
            var bob = SignIn("bob", "pw2");
            string local = Path.Combine(dataDir, "memo.docx");
            File.WriteAllText(local, "x");
            var file = ann.UploadFile(local, "memo.docx", ann.CreateFolder("Memos", ann.GetWorkspaceList().Single(w => w.Name == "Shared")), false);

            // OpenDocument gives DocumentState a handler for a document at the local path without
            // a real host.
            var state = DocumentState.Open(new OpenDocument { DocumentPath = local });
            var bobJoined = new System.Threading.ManualResetEventSlim();
            // Attaching the metadata takes a shared lock as ann and stores the lock manager in the
            // file's "LockInfo" attribute, which the next line reads back.
            Assert.True(state.AttachMetadata(file));
            var lockManager = (VelnoDorLockManager)file.Attributes["LockInfo"];
            lockManager.OnEditorAdded += (f, editor) => { if (editor.Name == "Bob Ray") bobJoined.Set(); };
            VelnoDorLockManager.LockFile(bob, file);
            // Waits for polling to report the second editor; Wait returns false on the 10-second
            // timeout, which fails the test.
            Assert.True(bobJoined.Wait(10000));
            // Sorting on the boolean puts false before true, so ann's id comes first and bob's
            // last whatever order the server reports them in.
            Assert.Equal(new[] { ann.CurrentUserId, bob.CurrentUserId }, bob.GetEditorIds(file).OrderBy(id => id == bob.CurrentUserId));

            state.Close();
            // Closing the document releases ann's shared lock and leaves bob's.
            Assert.Equal(new[] { bob.CurrentUserId }, bob.GetEditorIds(file));
        }

        /// <summary>Save online of a new Word document: the save dialog refuses an illegal name, then puts it in a workspace root.</summary>
        [Fact]
        public void SaveOnline_NewDocumentGoesWhereTheSaveDialogSays()
        {
            var ann = SignIn("ann", "pw1");
            string path = Path.Combine(dataDir, "memo.doc");
            File.WriteAllText(path, "memo");
            // Counts message boxes closed while the save dialog is driven; the name "memo?" should
            // raise exactly one.
            int refusals = 0;
            InWord((word, module) =>
            {
                var document = word.Open(path);
                // The dialog is driven by timers started before the ribbon click below, so they
                // are already ticking when the click opens it.
                DriveDialog<SolvaTra.FileBrowser.OpenSaveForms.SaveForms.PannelsSaveForm>("Shared", (form, node) =>
                {
                    Field<System.Windows.Forms.TextBox>(form, "nameBox").Text = "memo?";
                    Field<System.Windows.Forms.Button>(form, "saveButton").PerformClick();
                    Field<System.Windows.Forms.TextBox>(form, "nameBox").Text = "memo";
                    Field<System.Windows.Forms.Button>(form, "saveButton").PerformClick();
                }, () => refusals++);
                ((AddinExpress.MSO.ADXRibbonButton)module.FindRibbonControl("adxsaveAsRibbonButton")).PerformClick();
                // The document's state is no longer local once it has been saved online.
                Assert.False(DocumentState.GetByDocumentObject(document).IsLocal);
                document.Close();
            });
            Assert.Equal(1, refusals);
            var shared = ann.GetWorkspaceList().Single(w => w.Name == "Shared");
            // A workspace root is addressed as the workspace id, a semicolon, and the workspace id
            // again.
            Assert.Equal(new[] { "memo.doc" }, ann.GetFilesList(new SolvaTra.Common.Objects.SolvaTraFolder(shared.UniqueId + ";" + shared.UniqueId, ann)).Select(f => f.Name));
        }

        /// <summary>Ctrl+S only writes the file; the host's Save button (FileSave) checks the edit in as a new version.</summary>
        [Fact]
        public void SaveButton_ChecksTheOnlineDocumentIn_CtrlSOnlyWritesTheFile()
        {
            var ann = SignIn("ann", "pw1");
            string path = Path.Combine(dataDir, "memo.doc");
            File.WriteAllText(path, "first");
            var file = ann.UploadFile(path, "memo.doc", ann.CreateFolder("Memos", ann.GetWorkspaceList().Single(w => w.Name == "Shared")), false);
            // Writes the uploaded metadata into the file's side data, so the host treats the
            // opened local file as the online document.
            DocumentPropertiesFileHandler.SetPropertiesByFile(path, file);
            InWord((word, module) =>
            {
                var document = word.Open(path);
                document.Content = "second";
                // A plain save only writes the local file, so the server copy still reads "first".
                document.Save();
                Assert.Equal("first", File.ReadAllText(ann.GetFile(file).LocalFilePath));
                // The host's Save button checks the edit in: the server copy now reads "second"
                // and the token "2".
                word.ClickSave();
                Assert.Equal("second", File.ReadAllText(ann.GetFile(file).LocalFilePath));
                Assert.Equal("2", ann.GetFileMetadata(file.UniqueId).UpdateToken);
                document.Close();
            });
        }

        /// <summary>Open online: the file picked in the open dialog opens in Word as an online document.</summary>
        [Fact]
        public void OpenOnline_FilePickedInTheOpenDialogOpensOnline()
        {
            var ann = SignIn("ann", "pw1");
            string local = Path.Combine(dataDir, "plan.docx");
            File.WriteAllText(local, "plan");
            var shared = ann.GetWorkspaceList().Single(w => w.Name == "Shared");
            // Uploads to the workspace root under the name "plan"; the opened document's metadata
            // name is expected to read "plan.docx".
            ann.UploadFile(local, "plan", new SolvaTra.Common.Objects.SolvaTraFolder(shared.UniqueId + ";" + shared.UniqueId, ann), false);
            InWord((word, module) =>
            {
                DriveDialog<SolvaTra.FileBrowser.OpenSaveForms.OpenForms.PannelsOpenForm>("Shared", (form, node) =>
                {
                    var list = (System.Windows.Forms.ListView)form.Controls.Find("listView", true).Single();
                    // The list fills asynchronously, so the step waits until exactly one item is
                    // present before selecting it.
                    ContactsTests.Until(() => list.Items.Count == 1);
                    list.Items[0].Selected = true;
                    Field<System.Windows.Forms.Button>(form, "openButton").PerformClick();
                }, null);
                ((AddinExpress.MSO.ADXRibbonButton)module.FindRibbonControl("adxmainRibbonButton")).PerformClick();
                // Exactly one document state may be online, the one the open dialog produced.
                var opened = DocumentState.GetAll().Single(s => !s.IsLocal);
                Assert.Equal("plan.docx", opened.FileMetadata.Name);
                Assert.Equal("plan", File.ReadAllText(opened.DocumentHandler.DocumentPath));
                opened.Close();
            });
        }

        /// <summary>Once the dialog shows the named folder node, selects it and runs the step; closes message boxes it raises.</summary>
        private static void DriveDialog<T>(string folder, Action<T, System.Windows.Forms.TreeNode> step, Action onMessage) where T : System.Windows.Forms.Form
        {
            // Closes every message box found on each 100 ms tick, calling onMessage once per box
            // first, so a box raised by the step does not block the test.
            var boxes = new System.Windows.Forms.Timer { Interval = 100 };
            boxes.Tick += (sender, e) =>
            {
                foreach (var box in MessageBoxes.Open())
                {
                    if (onMessage != null) onMessage();
                    box.Close();
                }
            };
            // Polls every 100 ms for an open form of type T whose navigation tree holds a
            // SolvaTraNode with the folder's text; until one appears, the tick just returns and
            // tries again.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                var form = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault();
                var tree = form == null ? null : (System.Windows.Forms.TreeView)form.Controls.Find("NavigationTreeView", true).Single();
                var node = tree == null ? null : Flatten(tree.Nodes).FirstOrDefault(n => n.Text == folder && n is SolvaTra.FileBrowser.Base.SolvaTraNode);
                if (node == null)
                    return;
                // This timer is disposed before the step runs, so a nested message loop inside the
                // step cannot tick it again and repeat the step.
                timer.Dispose();
                tree.SelectedNode = node;
                step(form, node);
                // The box timer lives until the step ends, because the step's own clicks can raise
                // message boxes that it must close.
                boxes.Dispose();
            };
            boxes.Start();
            timer.Start();
        }

        /// <summary>
        /// Pre-order walk: each node comes before its descendants, recursing through every level;
        /// an empty collection gives an empty sequence.
        /// </summary>
        private static IEnumerable<System.Windows.Forms.TreeNode> Flatten(System.Windows.Forms.TreeNodeCollection nodes)
        {
            return nodes.Cast<System.Windows.Forms.TreeNode>().SelectMany(n => new[] { n }.Concat(Flatten(n.Nodes)));
        }

        /// <summary>
        /// Reads a private instance field by name through reflection; fields declared on base
        /// classes are not found this way, since GetField looks only at the runtime type's own
        /// non-public fields.
        /// </summary>
        private static TField Field<TField>(object owner, string name)
        {
            return (TField)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Creates a Word application and runs the test inside it through InHost.
        /// </summary>
        private static void InWord(Action<Microsoft.Office.Interop.Word.Application, IxriVia.IxriViaModule> test)
        {
            InHost(new Microsoft.Office.Interop.Word.Application(), test);
        }

        /// <summary>The module loaded into the host as Office does, past the first-run dialogs.</summary>
        private static void InHost<THost>(THost host, Action<THost, IxriVia.IxriViaModule> test)
        {
            // Snapshot taken before loading, so the reference comparison below keeps exactly the
            // provider instances this test signed in.
            var own = ServiceProviderFactory.GetAllProviderInstances().OfType<VelnoDorServiceProvider>().ToArray();
            var module = new IxriVia.IxriViaModule();
            try
            {
                AddinHost.Load(module, host);
                // The dialogs show only this test's account, not what earlier tests left registered.
                foreach (var other in ServiceProviderFactory.GetAllProviderInstances().Where(p => !own.Any(o => ReferenceEquals(o, p))))
                    ServiceProviderFactory.RemoveProviderInstance(other);
                test(host, module);
            }
            finally
            {
                // Runs in finally, so the module is shut down even when the test body throws.
                module.OnBeginShutdown();
            }
        }

        private static void Setting(string name, object value)
        {
            // Settings is reached by reflection through its static Default instance; the indexer
            // writes the value there in memory.
            var settings = (ApplicationSettingsBase)typeof(VelnoDorServiceProvider).Assembly
                .GetType("Solvatra.Providers.ServiceProviders.VelnoDor.Properties.Settings").GetProperty("Default").GetValue(null);
            settings[name] = value;
        }

        [Fact]
        public void AddinStarted_SaveWhileServerIsOffline_StaysFlaggedInTheCache_AndReachesTheServerWhenBackOnline()
        {
            // Singleton cache shared across the process, which is why the finally block removes
            // the file from it.
            var cache = SolvaTra.Common.Offline.SolvaTraCachingManager.Instance;
            // While this flag file exists, the cache reports the server as offline, as the
            // assertion after CheckServerStatusNow shows.
            string offlineFlag = Path.Combine(SolvaTra.Common.Utilities.CommonUtilities.AppDataPath, "OfflineModeForcedOn.flag");
            var ann = SignIn("ann", "pw1");
            string local = Path.Combine(dataDir, "offline.doc");
            File.WriteAllText(local, "first");
            // The document as the add-in keeps it after its upload: its side file, and (below) its cached copy.
            var uploaded = ann.UploadFile(local, "offline.doc", ann.CreateFolder("Away", ann.GetWorkspaceList().Single(w => w.Name == "Shared")), false);
            DocumentPropertiesFileHandler.SetPropertiesByFile(local, uploaded);
            var module = new IxriVia.IxriViaModule();
            var messages = new List<string>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            try
            {
                var word = new Microsoft.Office.Interop.Word.Application();
                AddinHost.Load(module, word);
                // Stores the uploaded file in the cache for the local path, so the offline save
                // has a cached copy to flag.
                cache.StoreFile(uploaded, local, true);
                File.WriteAllText(offlineFlag, "");
                // Checks status immediately instead of waiting for a scheduled check, so
                // CurrentStatus already reads Offline.
                cache.CheckServerStatusNow();
                Assert.Equal(SolvaTra.Common.Offline.ServerStatuses.Offline, cache.CurrentStatus);

                // Collects the text of each message box before closing it, so the offline notice
                // can be asserted after the save.
                timer.Tick += (s, e) =>
                {
                    foreach (var box in MessageBoxes.Open())
                    {
                        messages.Add(MessageBoxes.TextOf(box));
                        box.Close();
                    }
                };
                timer.Start();
                var document = word.Open(local);
                document.Content = "edited offline";
                ((AddinExpress.MSO.ADXRibbonButton)module.FindRibbonControl("adxsaveRibbonButton")).PerformClick();
                // Runs the module's queued work, so the save's effects and its message box occur
                // before the timer is stopped.
                module.ProcessMessages();
                timer.Stop();
                SolvaTra.Common.Objects.SolvaTraFileMetadata metadata = DocumentState.GetByDocumentObject(document).FileMetadata;
                Assert.Contains("Document can't be saved/updated online because you are offline.", messages);
                // The offline save marks the file as flagged in the cache, and the server still
                // holds "first".
                Assert.True(cache.IsFileFlagged(metadata));
                Assert.Equal("first", File.ReadAllText(ann.GetFile(uploaded).LocalFilePath));

                document.Close();
                File.Delete(offlineFlag);
                // With the flag file gone, the status check finds the server reachable and the
                // flagged file is uploaded; the loop waits up to 10 seconds for the flag to clear.
                cache.CheckServerStatusNow();
                var until = DateTime.Now.AddSeconds(10);
                while (cache.IsFileFlagged(metadata) && DateTime.Now < until)
                    System.Threading.Thread.Sleep(100);
                Assert.Equal("edited offline", File.ReadAllText(ann.GetFile(uploaded).LocalFilePath));
                Assert.False(cache.IsFileFlagged(metadata));
            }
            finally
            {
                // Deleting the flag again covers an assertion failure before the online phase; the
                // cached copy is removed because the cache outlives this test.
                File.Delete(offlineFlag);
                module.OnBeginShutdown();
                cache.RemoveFile(uploaded);
            }
        }

        /// <summary>
        /// Minimal document handler: visible, writable, with a settable path, and it returns itself
        /// as the document object.
        /// </summary>
        private sealed class OpenDocument : SolvaTra.AddinCommon.DocumentHandler.IDocumentHandler
        {
            public object Document { get { return this; } }
            public string DocumentPath { get; set; }
            public bool IsVisible { get { return true; } }
            public bool IsReadOnly { get { return false; } }
        }

        /// <summary>
        /// A free account (the licence stand-in refuses everyone): the document's pane hosts the
        /// provider's free comments control, though the server holds a comment, and Collaborate
        /// gets the premium-only panel.
        /// </summary>
        [Fact]
        public void FreeAccount_CommentsPaneAndCollaboratorsPanelArePremiumOnly()
        {
            var ann = SignIn("ann", "pw1");
            string path = Path.Combine(dataDir, "notes.doc");
            File.WriteAllText(path, "x");
            var file = ann.UploadFile(path, "notes.doc", ann.CreateFolder("Talks", ann.GetWorkspaceList().Single(w => w.Name == "Shared")), false);
            ann.AddComment(file, "Looks good", true);
            DocumentPropertiesFileHandler.SetPropertiesByFile(path, file);
            InWord((word, module) =>
            {
                var document = word.Open(path);
                // The task panes manager is a private field of the module, read by reflection; the
                // first pane belongs to the opened document.
                var panes = (AddinExpress.WD.ADXWordTaskPanesManager)typeof(IxriVia.IxriViaModule).GetField("wordTaskPanesManager", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(module);
                var bar = ((IxriVia.TaskPanes.WordProviderInfoTaskPane)panes.Items[0].TaskPaneInstance).GetInfoBar();
                // The info bar holds the provider's free comments control and not the shared
                // comments control, even though the server has a comment for this file.
                Assert.Single(bar.Controls.OfType<Solvatra.Providers.ServiceProviders.VelnoDor.UIManager.VelnoDorFreeCommentsControl>());
                Assert.Empty(bar.Controls.OfType<SolvaTra.UI.Comments.CommentsControl>());
                // For this account the UI manager returns the empty subscribers control for the
                // document's metadata.
                Assert.IsType<Solvatra.Providers.ServiceProviders.VelnoDor.UIManager.VelnoDorEmptySubscibersControl>(ann.UIManager.GetCollaboratorsControl(DocumentState.GetByDocumentObject(document).FileMetadata));
                document.Close();
            });
        }

        /// <summary>Check for file updates finds the newer version; Overwrite on a free account shows the premium notice and leaves the deck.</summary>
        [Fact]
        public void Overwrite_OnAFreeAccount_ShowsThePremiumNoticeAndLeavesThePresentation()
        {
            var ann = SignIn("ann", "pw1");
            string path = Path.Combine(dataDir, "deck.ppt");
            // Local deck content the test expects to survive the refused overwrite unchanged.
            File.WriteAllText(path, "Plan\nGoals\n");
            var folder = ann.CreateFolder("Decks", ann.GetWorkspaceList().Single(w => w.Name == "Shared"));
            DocumentPropertiesFileHandler.SetPropertiesByFile(path, ann.UploadFile(path, "deck.ppt", folder, false));
            var bob = SignIn("bob", "pw2");
            string newer = Path.Combine(dataDir, "newer.ppt");
            File.WriteAllText(newer, "Plan\nGoals and hires\nRisks\n");
            // bob uploads a newer version, so the check for updates below has something to find.
            bob.UpdateFile(bob.GetFilesList(folder).Single(), newer, true);
            InHost(new Microsoft.Office.Interop.PowerPoint.Application(), (powerPoint, module) =>
            {
                var presentation = powerPoint.Open(path);
                var overwrite = (AddinExpress.MSO.ADXRibbonButton)module.FindRibbonControl("adxreplaceContentRibbonButton");
                ((AddinExpress.MSO.ADXRibbonButton)module.FindRibbonControl("adxcheckFileUpdatesRibbonButton")).PerformClick();
                // Finding the newer version enables the Overwrite button.
                Assert.True(overwrite.Enabled);

                string notice = null;
                using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    // Waits for the premium notification form, joins the text of its top-level
                    // controls into one string, and closes it so the click can return.
                    timer.Tick += (s, e) =>
                    {
                        var form = System.Windows.Forms.Application.OpenForms.OfType<Solvatra.Providers.ServiceProviders.VelnoDor.UIManager.VelnoDorOnlyPremiumNotificationForm>().FirstOrDefault();
                        if (form == null) return;
                        notice = string.Join(" ", form.Controls.Cast<System.Windows.Forms.Control>().Select(c => c.Text));
                        form.Close();
                    };
                    timer.Start();
                    overwrite.PerformClick();
                    // Runs queued module work while the timer is still alive, since the timer is
                    // disposed when the using block ends.
                    module.ProcessMessages();
                }

                Assert.Contains("Co-authoring is available only for premium accounts.", notice);
                // The local file keeps its original content, so the overwrite did not happen.
                Assert.Equal("Plan\nGoals\n", File.ReadAllText(path));
                presentation.Close();
            });
        }

        [Fact]
        public void Branding_AddinNamesRibbonImageAndResourceOverrides()
        {
            var calls = new Dictionary<string, object[]>();
            // The transparent proxy stands for the add-in interface; each call on it is recorded
            // in calls by method name.
            var addin = (IOfficeAddIn)new Recorder(calls).GetTransparentProxy();
            var branding = new VelnoDorAddinResourceProvider();
            branding.InitializeOfficeAddin(addin);
            // Property setters arrive as set_ calls, so the first argument is the value assigned.
            Assert.Equal("CD", calls["set_AddinName"][0]);
            Assert.Equal("CD", calls["set_RibbonTabKeyTip"][0]);
            var images = (System.Windows.Forms.ImageList)calls["SetRibbonMenuImage"][0];
            Assert.Equal(new System.Drawing.Size(32, 32), images.ImageSize);
            // The second argument of SetRibbonMenuImage is an image key that must be present in
            // the 32x32 image list passed as the first.
            Assert.True(images.Images.ContainsKey((string)calls["SetRibbonMenuImage"][1]));
            // CD texts override the shared ones; other keys fall back to them.
            var resources = branding.GetResourceProvider();
            Assert.Equal("Workspaces", resources.GetObject("Addin_Dashboard"));
            // A key the branding does not override resolves to the same object as the shared
            // GalriTo resources give.
            Assert.Equal(SolvaTra.Resources.GalriTo.Instance.GetObject("Addin_About"), resources.GetObject("Addin_About"));
        }

        /// <summary>Records the calls made on an interface (the Office add-in the branding sets up).</summary>
        private sealed class Recorder : RealProxy
        {
            /// <summary>
            /// Shared with the test; a later call to the same method replaces the earlier entry, so
            /// only the last arguments are kept.
            /// </summary>
            private readonly Dictionary<string, object[]> calls;
            public Recorder(Dictionary<string, object[]> calls) : base(typeof(IOfficeAddIn)) { this.calls = calls; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                calls[call.MethodName] = call.Args;
                // Every call returns null with no out arguments, which is enough for the setters
                // and void methods the branding calls.
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
