using System;
using System.IO;
using AddinExpress.MSO;
using SolvaTra.Common.Core;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace Example
{
    /// <summary>
    /// Does what Office and Add-in Express do for the add-in: starts the host program (Word,
    /// Excel or PowerPoint by the document's extension), loads the add-in module into it, opens
    /// the document, runs the ribbon commands named on the command line as the user's clicks, and
    /// closes the document and the host.
    /// An argument COMBO-ID=WORDS types the words into that ribbon combo box; "save" saves the
    /// document as the user's Ctrl+S does; "FileSave" clicks the host's Save button, which the
    /// add-in hears first (the FileSave command).
    /// Usage: Example.exe DOCUMENT [RIBBON-CONTROL-ID | COMBO-ID=WORDS | save | FileSave ...]
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example.exe DOCUMENT [RIBBON-CONTROL-ID...]");
                return 2;
            }

            string path = Path.GetFullPath(args[0]);
            string extension = Path.GetExtension(path).ToLowerInvariant();
            var module = new IxriVia.IxriViaModule();
            object document;
            Action close, save;
            if (extension.StartsWith(".xls"))
            {
                var excel = new Excel.Application();
                Start(module, excel);
                var workbook = excel.Workbooks.Open(path);
                document = workbook;
                close = () => workbook.Close();
                save = () => workbook.Save();
            }
            else if (extension.StartsWith(".ppt"))
            {
                var powerPoint = new PowerPoint.Application();
                Start(module, powerPoint);
                var presentation = powerPoint.Open(path);
                document = presentation;
                close = () => presentation.Close();
                save = () => presentation.Save();
            }
            else
            {
                var word = new Word.Application();
                Start(module, word);
                var wordDocument = word.Open(path);
                document = wordDocument;
                close = () => wordDocument.Close();
                save = () => wordDocument.Save();
            }
            Report(module, document);

            for (int i = 1; i < args.Length; i++)
            {
                string[] typed = args[i].Split(new[] { '=' }, 2);
                var combo = module.FindRibbonControl(typed[0]) as ADXRibbonComboBox;
                if (combo != null && typed.Length == 2)
                {
                    Console.WriteLine("Type \"{0}\" into {1}", typed[1], typed[0]);
                    combo.Text = typed[1];
                    continue;
                }
                if (args[i] == "save" || args[i] == "FileSave")
                {
                    Console.WriteLine(args[i] == "save" ? "Save" : "Save button");
                    if (args[i] == "save") save();
                    else ((Microsoft.Office.Core.HostApplicationBase)module.HostApplication).ClickSave();
                    module.ProcessMessages();
                    Report(module, document);
                    continue;
                }
                var button = module.FindRibbonControl(args[i]) as ADXRibbonButton;
                if (button == null)
                {
                    Console.Error.WriteLine("No ribbon button " + args[i]);
                    return 2;
                }
                Console.WriteLine("Click " + args[i]);
                button.PerformClick();
                module.ProcessMessages();
                Report(module, document);
            }

            close();
            module.OnBeginShutdown();
            Console.WriteLine("Host closed");
            return 0;
        }

        /// <summary>Office loads the add-in into the host, then tells it that start-up is complete.</summary>
        private static void Start(IxriVia.IxriViaModule module, object host)
        {
            module.OnConnection(host);
            module.OnStartupComplete();
            Console.WriteLine("Add-in {0} started in {1}", module.AddinName, host.GetType().FullName);
        }

        private static void Report(ADXAddinModule module, object document)
        {
            DocumentState state = DocumentState.GetByDocumentObject(document);
            string where = state == null ? "unknown" : state.IsLocal ? "local" : "online (" + state.FileMetadata.Provider.ProviderName + ")";
            Console.WriteLine("Document {0}: {1}", document.GetType().Name, where);
        }
    }
}
