/*
 * Tests two document services: the side-file that keeps a document's properties next to it, and
 * the timed monitors a document state runs. The first test writes properties twice, reads them
 * back, then damages the side-file to show that a parse failure reads as null. The second test
 * counts monitor callbacks through a run, a pause, a removal and a resume. Both tests are in the
 * Environment collection, so they do not run in parallel with the other tests in it.
 */
using System;
using System.IO;
using System.Threading;
using SolvaTra.AddinCommon.DocumentHandler;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using Xunit;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public class DocumentFilesTests
    {
        [Fact]
        public void SideFileIsWrittenReplacedAndRead()
        {
            // A random name under the temp folder means no side-file exists yet, which is why the
            // first read returns null.
            string doc = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
            // The lambda picks a return value by the member name it is given: the provider name
            // gets one string and every other member gets "init".
            var provider = Fake.Of<ISolvaTraServiceProvider>(m => m == "get_ProviderName" ? "Velno" : "init");
            Assert.Null(DocumentPropertiesFileHandler.GetPropertiesByFile(doc));

            DocumentPropertiesFileHandler.SetPropertiesByFile(doc, new SolvaTraFileMetadata(provider) { UniqueId = "id1", UpdateToken = "t1" });
            // The second write, with token t2, replaces the first record instead of adding one, so
            // the read below sees only t2.
            DocumentPropertiesFileHandler.SetPropertiesByFile(doc, provider, "id1", "t2");
            var props = DocumentPropertiesFileHandler.GetPropertiesByFile(doc);
            // The values are joined in the order the handler stores them, so this literal pins
            // both the values and their order.
            Assert.Equal("False|Velno|id1|t2|init|None", string.Join("|", props.Values));
            Assert.Equal("t2", props["DocumentUpdateToken"]);

            // A damaged side-file reads as no properties.
            File.SetAttributes(doc + ".solvatra_metadata", FileAttributes.Normal);
            // An unclosed root element makes the XML unreadable.
            File.WriteAllText(doc + ".solvatra_metadata", "<Properties>");
            Assert.Null(DocumentPropertiesFileHandler.GetPropertiesByFile(doc));
            // The test removes its side-file itself, because no fixture cleans up the temp folder.
            File.Delete(doc + ".solvatra_metadata");
        }

        [Fact]
        public void MonitorsRunAtTheirIntervalsAndSkipWhilePaused()
        {
            var state = DocumentState.Open(Fake.Of<IDocumentHandler>(m => m == "get_DocumentPath" ? "" : null));
            int fast = 0, slow = 0;
            // Each callback counts its runs with Interlocked because it may run on another thread,
            // and it always returns true.
            state.DocumentMonitor.RegisterMonitor("fast", TimeSpan.FromMilliseconds(100), s => Interlocked.Increment(ref fast) > 0, false);
            state.DocumentMonitor.RegisterMonitor("slow", TimeSpan.FromMilliseconds(250), s => Interlocked.Increment(ref slow) > 0, true);
            Thread.Sleep(1100);
            // Over 1.1 s, a 100 ms interval gives about 11 runs and a 250 ms interval about 4. The
            // ranges allow for timer jitter and for a run at start.
            Assert.InRange(fast, 6, 12);
            Assert.InRange(slow, 3, 6);

            state.IsMonitorPaused = true;
            // The 150 ms wait lets a callback that is already running finish before the counts are
            // sampled.
            Thread.Sleep(150);
            int pausedFast = fast, pausedSlow = slow;
            Thread.Sleep(500);
            // Neither count may move during 500 ms of pause, which covers several intervals of
            // both monitors.
            Assert.Equal(new[] { pausedFast, pausedSlow }, new[] { fast, slow });

            // Fast is removed while paused. After the resume only slow may count again, which
            // shows that removal lasts beyond the pause.
            state.DocumentMonitor.RemoveMonitor("fast");
            state.IsMonitorPaused = false;
            Thread.Sleep(600);
            Assert.Equal(pausedFast, fast);
            Assert.True(slow > pausedSlow);
            state.Close();
        }
    }
}
