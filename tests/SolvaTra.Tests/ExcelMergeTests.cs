/*
 * Runs internal merge classes of the library that holds ArgChecker by reflection, against live
 * Excel and PowerPoint instances. Each Excel test builds one workbook with tracking written into
 * it and saves it as the baseline. It copies that file to server and user books so all three share
 * ids, edits the copies, and links their sheets with Pair. It then runs a sync job and checks the
 * server book. New and Call find members by name and argument count, so a renamed type or an extra
 * overload shows up only at run time.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolvaTra.Tests
{
    public class ExcelMergeTests
    {
        /// <summary>
        /// The assembly with the internal types, reached through a public type that it also
        /// contains.
        /// </summary>
        private static readonly Assembly Lib = typeof(SolvaTra.Common.Utilities.ArgChecker).Assembly;

        private static object New(string type, params object[] args)
        {
            // GetType with throwOnError set fails at once on a wrong type name, and the binding
            // flags reach non-public constructors too.
            return Activator.CreateInstance(Lib.GetType(type, true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        private static object Call(object target, string method, params object[] args)
        {
            // Takes the first public method with that name and argument count without checking
            // parameter types; for a void method Invoke returns null.
            return target.GetType().GetMethods().First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);
        }

        private static Excel.Range Cell(Excel.Workbook book, int row, int column)
        {
            // Row and column are 1-based, as the Cells indexer requires.
            return (Excel.Range)((Excel.Worksheet)book.Worksheets["Sheet1"]).Cells[row, column];
        }

        // The handles of the server, user and baseline books, their sheets paired as
        // WorkbookDiffSession.SettingsDependentOperation leaves them.
        private static void Pair(Excel.Application app, string dir, Excel.Workbook server, Excel.Workbook user, out object serverHandle, out object userHandle, out object baseHandle)
        {
            serverHandle = New("WorkbookSessions.WorkbookHandle", "server", server);
            userHandle = New("WorkbookSessions.WorkbookHandle", "user", user);
            // The baseline is opened again from base.xml, so it is a separate workbook from the
            // tracked one.
            baseHandle = New("WorkbookSessions.WorkbookHandle", "base", app.Workbooks.Open(Path.Combine(dir, "base.xml")));
            object serverSheet = Call(serverHandle, "GetSheet", "Sheet1"), userSheet = Call(userHandle, "GetSheet", "Sheet1"), baseSheet = Call(baseHandle, "GetSheet", "Sheet1");
            // Links each side's sheet to the baseline sheet through SetCacheRef and to the other
            // side's sheet through SetCounterpart, in both directions.
            Call(serverSheet, "SetCacheRef", baseSheet);
            Call(serverSheet, "SetCounterpart", userSheet);
            Call(userSheet, "SetCacheRef", baseSheet);
            Call(userSheet, "SetCounterpart", serverSheet);
        }

        // The cell pass of a merge (as WorkbookDiffSession runs it): server book = Source, the
        // user's book = Destination, the last synced copy = Settings, all three saved from one
        // tracked book so their cells share ids.
        [Fact]
        public void ReconciliationAppliesUserOnlyChangeAndOffersChoiceForBothSides()
        {
            // A unique temp folder per run keeps the three files of one test apart from any other.
            string dir = Path.Combine(Path.GetTempPath(), "merge-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var app = new Excel.Application();
            Excel.Workbook book = app.Workbooks.Add();
            Cell(book, 1, 1).Formula = "a";
            Cell(book, 2, 2).Formula = "b";
            // RefreshPane(true) on a handle writes the tracking into the book before SaveAs, so
            // every copy carries the same ids.
            Call(New("WorkbookSessions.WorkbookHandle", "tracked", book), "RefreshPane", true);
            book.SaveAs(Path.Combine(dir, "base.xml"));
            File.Copy(Path.Combine(dir, "base.xml"), Path.Combine(dir, "server.xml"));
            File.Copy(Path.Combine(dir, "base.xml"), Path.Combine(dir, "user.xml"));
            Excel.Workbook server = app.Workbooks.Open(Path.Combine(dir, "server.xml")), user = app.Workbooks.Open(Path.Combine(dir, "user.xml"));
            // A1 is changed differently on each side, while B2 is changed by the user only.
            Cell(server, 1, 1).Formula = "server";
            Cell(user, 1, 1).Formula = "user";
            Cell(user, 2, 2).Formula = "user only";

            object serverHandle, userHandle, baseHandle;
            Pair(app, dir, server, user, out serverHandle, out userHandle, out baseHandle);
            Call(serverHandle, "SetSuppressUI", false);

            object job = New("SheetSync.Reconciliation.SheetSyncJob", serverHandle, userHandle, baseHandle);
            Call(job, "Execute");

            // The user-only change reaches the server book, while A1, changed on both sides, keeps
            // the server's value and yields one MultiCellOption entry to choose from.
            Assert.Equal("user only", Cell(server, 2, 2).Formula);
            Assert.Equal("server", Cell(server, 1, 1).Formula);
            Assert.Equal("CellOptions.MultiCellOption", ((IList)Call(job, "GetEntries")).Cast<object>().Single().GetType().FullName);
            Directory.Delete(dir, true);
        }

        // The row pass (as WorkbookDiffSession runs it): a row the user inserted above tracked rows
        // is inserted in the server book too, pushing the server's rows down, and the baseline's
        // tracking follows.
        [Fact]
        public void RowSyncJobInsertsUserRowIntoServerBook()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rows-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var app = new Excel.Application();
            Excel.Workbook book = app.Workbooks.Add();
            Cell(book, 1, 1).Formula = "a";
            Cell(book, 2, 1).Formula = "b";
            Cell(book, 3, 1).Formula = "c";
            Call(New("WorkbookSessions.WorkbookHandle", "tracked", book), "RefreshPane", true);
            book.SaveAs(Path.Combine(dir, "base.xml"));
            File.Copy(Path.Combine(dir, "base.xml"), Path.Combine(dir, "server.xml"));
            File.Copy(Path.Combine(dir, "base.xml"), Path.Combine(dir, "user.xml"));
            Excel.Workbook server = app.Workbooks.Open(Path.Combine(dir, "server.xml")), user = app.Workbooks.Open(Path.Combine(dir, "user.xml"));
            // Inserting an empty row at 2 in the user's book moves b and c down to rows 3 and 4
            // before the new row is filled.
            Cell(user, 2, 1).EntireRow.Insert();
            Cell(user, 2, 1).Formula = "new";
            // The server's own change, to c in row 3.
            Cell(server, 3, 1).Formula = "c2";

            object serverHandle, userHandle, baseHandle;
            Pair(app, dir, server, user, out serverHandle, out userHandle, out baseHandle);

            Call(New("WorksheetSync.RowSyncJob", serverHandle, userHandle, baseHandle), "Execute");

            // The server book gains an empty row 2, since this pass inserts the row but not its
            // contents. Its own edit c2 moves down to row 4.
            Assert.Equal(new[] { "a", "", "b", "c2" }, Enumerable.Range(1, 4).Select(r => (string)Cell(server, r, 1).Formula));
            object userRow = Call(Call(userHandle, "GetCatalog"), "FindRowAt", "Sheet1", 2, false);
            object serverRow = Call(Call(serverHandle, "GetCatalog"), "FindRowAt", "Sheet1", 2, false);
            // The inserted rows on both sides are expected to carry the same id.
            Assert.Equal(Call(userRow, "GetId"), Call(serverRow, "GetId"));
            // The tracked cell "b" now sits in row 3 of the server book and of the baseline's tracking.
            object serverB = ((IEnumerable)Call(Call(serverHandle, "GetCatalog"), "GetItems")).Cast<object>().Single(c => (int)Call(c, "GetRow") == 3);
            // Finds the baseline entry with the same id as the server's row-3 item and expects it
            // at row 3 as well.
            object baseB = ((IEnumerable)Call(Call(baseHandle, "GetCatalog"), "GetItems")).Cast<object>().Single(c => Call(c, "GetId").Equals(Call(serverB, "GetId")));
            Assert.Equal(3, Call(baseB, "GetRow"));
            Directory.Delete(dir, true);
        }

        // A server copy saved without the add-in's tracking holds none of the user's ids: the row
        // and cell passes still run over the rows the user deleted.
        [Fact]
        public void RowAndCellPassesRunAgainstAnUntrackedServerBook()
        {
            string dir = Path.Combine(Path.GetTempPath(), "untracked-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var app = new Excel.Application();
            // The second book never gets tracking, so the server copy saved from it holds none of
            // the ids.
            Excel.Workbook book = app.Workbooks.Add(), plain = app.Workbooks.Add();
            for (int row = 1; row <= 4; row++)
            {
                Cell(book, row, 1).Formula = "r" + row;
                Cell(plain, row, 1).Formula = "r" + row;
            }
            Call(New("WorkbookSessions.WorkbookHandle", "tracked", book), "RefreshPane", true);
            book.SaveAs(Path.Combine(dir, "base.xml"));
            File.Copy(Path.Combine(dir, "base.xml"), Path.Combine(dir, "user.xml"));
            plain.SaveAs(Path.Combine(dir, "server.xml"));
            Excel.Workbook server = app.Workbooks.Open(Path.Combine(dir, "server.xml")), user = app.Workbooks.Open(Path.Combine(dir, "user.xml"));
            // Deleting row 1 twice removes the user's first two rows.
            Cell(user, 1, 1).EntireRow.Delete();
            Cell(user, 1, 1).EntireRow.Delete();

            object serverHandle, userHandle, baseHandle;
            Pair(app, dir, server, user, out serverHandle, out userHandle, out baseHandle);
            Call(New("SheetSync.Reconciliation.SheetSyncJob", serverHandle, userHandle, baseHandle), "Execute");
            // Pair runs again so the row pass gets fresh handles and links. The test checks only
            // that both passes finish without throwing.
            Pair(app, dir, server, user, out serverHandle, out userHandle, out baseHandle);
            Call(New("WorksheetSync.RowSyncJob", serverHandle, userHandle, baseHandle), "Execute");
            Directory.Delete(dir, true);
        }

        // The pivot pass: the user's new pivot on a paired sheet is copied to the server book; one
        // on a sheet the user added, which has no counterpart there, is left to the sheet pass.
        [Fact]
        public void PivotPassCopiesTheUsersNewPivot_AndSkipsOneOnANewSheet()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pivots-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var app = new Excel.Application();
            Excel.Workbook book = app.Workbooks.Add();
            // The baseline is an empty book, so both pivots are new on the user's side.
            book.SaveAs(Path.Combine(dir, "base.xml"));
            File.Copy(Path.Combine(dir, "base.xml"), Path.Combine(dir, "server.xml"));
            File.Copy(Path.Combine(dir, "base.xml"), Path.Combine(dir, "user.xml"));
            Excel.Workbook server = app.Workbooks.Open(Path.Combine(dir, "server.xml")), user = app.Workbooks.Open(Path.Combine(dir, "user.xml"));
            // p1 goes on the paired Sheet1 at A5, built from A1:A2 of that sheet.
            var userSheet = (Excel.Worksheet)user.Worksheets["Sheet1"];
            ((Excel.PivotTables)userSheet.PivotTables()).Add("p1", "Sheet1!A1:A2", Cell(user, 5, 1), 2, 2);
            // A sheet added after Sheet1 has no counterpart in the server book.
            var newSheet = (Excel.Worksheet)user.Worksheets.Add(after: userSheet);
            ((Excel.PivotTables)newSheet.PivotTables()).Add("p2", "Sheet1!A1:A2", (Excel.Range)newSheet.Cells[1, 1], 2, 2);

            object serverHandle, userHandle, baseHandle;
            Pair(app, dir, server, user, out serverHandle, out userHandle, out baseHandle);
            Call(New("PivotSync.PivotSyncTask", serverHandle, userHandle, baseHandle), "Execute");

            // Only p1 ends up on the server's Sheet1; p2 is neither copied nor treated as an
            // error.
            Assert.Equal("p1", ((Excel.PivotTables)((Excel.Worksheet)server.Worksheets["Sheet1"]).PivotTables()).Cast<Excel.PivotTable>().Single().Name);
            Directory.Delete(dir, true);
        }

        // A sheet named with a quote is written quoted, the quote doubled, in the tracking; it is
        // read back to the same sheet and cell.
        [Fact]
        public void TrackingOfASheetNamedWithAQuoteIsReadBack()
        {
            Excel.Workbook book = new Excel.Application().Workbooks.Add();
            var sheet = (Excel.Worksheet)book.Worksheets["Sheet1"];
            ((Excel.Range)sheet.Cells[2, 2]).Formula = "x";
            // The sheet is renamed to a name with an apostrophe after its cell has been set.
            sheet.Name = "Ann's";
            Call(New("WorkbookSessions.WorkbookHandle", "tracked", book), "RefreshPane", true);
            // A second handle on the same book reads back the tracking that the first handle
            // wrote, and finds exactly one item.
            object cell = ((IEnumerable)Call(Call(New("WorkbookSessions.WorkbookHandle", "again", book), "GetCatalog"), "GetItems")).Cast<object>().Single();
            Assert.NotNull(Call(cell, "GetSheet"));
            // That item must point at the renamed sheet and at row 2, column 2.
            Assert.Equal(new object[] { 2, 2 }, new[] { Call(cell, "GetRow"), Call(cell, "GetColumn") });
        }
    }

    public class PowerPointMergeTests
    {
        /// <summary>Overwrite: the slides give way to the newer version's, and the slides whose text differed are listed.</summary>
        [Fact]
        public void ReplaceContentTakesTheNewerSlidesAndListsTheDifferingOnes()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pptmerge-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Each line of these files is treated as one slide: the newer file changes slide 2 and
            // adds slide 3.
            string path = Path.Combine(dir, "deck.ppt"), newer = Path.Combine(dir, "newer.ppt");
            File.WriteAllText(path, "Plan\nGoals\n");
            File.WriteAllText(newer, "Plan\nGoals and hires\nRisks\n");
            IxriVia.TaskPanes.PPT.PowerPointConflictsTaskPane.Conflict[] listed = null;
            Action<Microsoft.Office.Interop.PowerPoint.Presentation, IxriVia.TaskPanes.PPT.PowerPointConflictsTaskPane.Conflict[]> onConflicts = (p, c) => listed = c;
            // The event is static, so the handler is removed in finally.
            IxriVia.TaskPanes.PPT.PowerPointConflictsTaskPane.OnConflictsSet += onConflicts;
            try
            {
                var presentation = new Microsoft.Office.Interop.PowerPoint.Application().Open(path);
                new IxriVia.Merge.PowerPointMergeHandler(presentation).ReplaceContent(newer);
                presentation.Close();
                Assert.Equal("Plan\nGoals and hires\nRisks\n", File.ReadAllText(path));
                // Each conflict prints as the slide number, the old text, an arrow and the new
                // text. An added slide has empty old text, hence the two spaces.
                Assert.Equal(new[] { "2: Goals -> Goals and hires", "3:  -> Risks" }, listed.Select(c => c.ToString()));
            }
            finally
            {
                IxriVia.TaskPanes.PPT.PowerPointConflictsTaskPane.OnConflictsSet -= onConflicts;
                Directory.Delete(dir, true);
            }
        }
    }
}
