using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using AddinExpress.MSO;
using IxriVia;
using IxriVia.Search;
using Microsoft.Office.Core;
using SolvaTra.Common.Config;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace SolvaTra.Tests
{
    /// <summary>
    /// The web and image search buttons of the add-in in the Word and Excel stand-ins: the search
    /// form asks the search service stand-in (stubs/SearchServer) for the combo's words, and Insert
    /// pastes the picture picked into the document (in Excel, on the active sheet at the active cell).
    /// </summary>
    [Collection("Environment")]
    public class SearchTests
    {
        [Theory]
        [InlineData("letter.doc", "adxwebSearchRibbonButton")]
        [InlineData("book.xls", "adximageSearchRibbonButton")]
        public void SearchListsThePicturesNamedAndInsertsThePickedOne(string name, string button)
        {
            string pictures = Path.Combine(Path.GetTempPath(), "pictures-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pictures);
            // Only cat and dog match the words "dog cat"; house shows that pictures that don't
            // match are left out, and the differing sizes let the listed text and the inserted
            // picture be told apart.
            new Bitmap(40, 30).Save(Path.Combine(pictures, "cat.png"));
            new Bitmap(30, 20).Save(Path.Combine(pictures, "dog.png"));
            new Bitmap(10, 10).Save(Path.Combine(pictures, "house.png"));
            // Port 0 lets the OS pick a free loopback port, freed again for the server to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(RepoPaths.Root, "stubs", "SearchServer", "bin", "Debug", "net48", "SearchServer.exe");
            var server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", exe, port, pictures)) { UseShellExecute = false, RedirectStandardOutput = true });
            var module = new IxriViaModule();
            try
            {
                // Waits for the server's first output line before any search, then drains the rest
                // so the pipe never blocks it.
                server.StandardOutput.ReadLine();
                server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
                var settings = (ApplicationSettingsBase)typeof(IxriViaModule).Assembly.GetType("IxriVia.Properties.Settings").GetProperty("Default").GetValue(null);
                settings["SearchServiceUrl"] = "http://127.0.0.1:" + port;
                string path = Path.Combine(pictures, name);
                Action save;
                if (name.EndsWith(".xls"))
                {
                    var excel = new Excel.Application();
                    AddinHost.Load(module, excel);
                    File.WriteAllText(path, "<workbook><sheet name=\"Sheet1\" visible=\"-1\" /><sheet name=\"Sheet2\" visible=\"-1\" /></workbook>");
                    Excel.Workbook book = excel.Workbooks.Open(path);
                    ((Excel.Worksheet)book.Worksheets[2]).get_Range("C2").Select();
                    save = book.Save;
                }
                else
                {
                    var word = new Word.Application();
                    AddinHost.Load(module, word);
                    File.WriteAllText(path, "Dear Ann,");
                    save = word.Open(path).Save;
                }
                ((ADXRibbonComboBox)module.FindRibbonControl("adxcomboBox")).Text = "dog cat";

                string[] listed = null;
                var timer = new Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // The EULA comes first; its one button is clicked and the tick ends, so the
                    // search form is handled on a later tick.
                    Form eula = Application.OpenForms.OfType<SearchEulaForm>().FirstOrDefault();
                    if (eula != null)
                    {
                        eula.Controls.OfType<Button>().Single().PerformClick();
                        return;
                    }
                    SearchForm form = Application.OpenForms.OfType<SearchForm>().FirstOrDefault();
                    var list = form == null ? null : form.Controls.OfType<ListBox>().Single();
                    // Waits until results are listed, and acts only once: after listed is set,
                    // later ticks do nothing.
                    if (list == null || list.Items.Count == 0 || listed != null) return;
                    listed = list.Items.Cast<string>().ToArray();
                    // Index 1 is dog.png, 30 x 20, the picture checked after saving.
                    list.SelectedIndex = 1;
                    form.Controls.OfType<Button>().Single(b => b.Text == "Insert").PerformClick();
                };
                timer.Start();
                ((ADXRibbonButton)module.FindRibbonControl(button)).PerformClick();
                // The button's click returns only after the search form closes, the ticks running
                // in its message loop meanwhile; the timer is disposed before saving.
                timer.Dispose();
                save();

                Assert.Equal(new[] { "cat.png (40 x 30)", "dog.png (30 x 20)" }, listed);
                if (name.EndsWith(".xls"))
                {
                    Excel.Workbook reopened = new Excel.Application().Workbooks.Open(path);
                    Assert.Empty(((Excel.Worksheet)reopened.Worksheets[1]).Shapes);
                    Excel.Shape shape = ((Excel.Worksheet)reopened.Worksheets[2]).Shapes.Cast<Excel.Shape>().Single();
                    // 22.5 x 15 is the 30 x 20 dog picture scaled by 0.75; 96 and 15 are the left
                    // and top expected at C2.
                    Assert.Equal(Tuple.Create(MsoShapeType.msoPicture, 96f, 15f, 22.5f, 15f), Tuple.Create(shape.Type, shape.Left, shape.Top, shape.Width, shape.Height));
                    return;
                }
                string[] lines = File.ReadAllLines(path);
                Assert.Equal("Dear Ann,", lines[0]);
                // The saved Word text keeps a data URL line; Substring(22) strips its 22-character
                // "data:image/png;base64," prefix before decoding.
                using (var picture = Image.FromStream(new MemoryStream(Convert.FromBase64String(lines.Single(l => l.StartsWith("data:image/png;base64,")).Substring(22)))))
                    Assert.Equal(new Size(30, 20), picture.Size);
            }
            finally
            {
                module.OnBeginShutdown();
                // Office runs each host in a process of its own; here later tests' hosts share this one.
                SolvaTra.AddinCommon.OfficeDocumentHelper.SetExcelApp(null);
                server.Kill();
                server.WaitForExit();
                Directory.Delete(pictures, true);
            }
        }
    }
}
