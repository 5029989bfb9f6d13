// Stand-in for the Office shared object model (Microsoft.Office.Core): command bars and the
// tri-state enum, plus the document events a host program raises (the example host drives them).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoFalse = 0, msoTrue = -1, msoCTrue = 1, msoTriStateMixed = -2, msoTriStateToggle = -3 }

    public enum MsoShapeType { msoAutoShape = 1, msoChart = 3, msoPicture = 13, msoTextBox = 17, msoGroup = 6 }

    /// <summary>A built-in command (id 3 Save, 19 Copy, 22 Paste) run against its host.</summary>
    public class CommandBarControl
    {
        private readonly Action execute;
        public CommandBarControl(int id, Action execute) { Id = id; this.execute = execute; }
        public int Id { get; private set; }
        public void Execute() { if (execute != null) execute(); }
    }

    public class CommandBar
    {
        private readonly Dictionary<int, CommandBarControl> controls = new Dictionary<int, CommandBarControl>();
        public void Add(int id, Action execute) { controls[id] = new CommandBarControl(id, execute); }
        public CommandBarControl FindControl(object type, object id, object tag, object visible, object recursive)
        {
            CommandBarControl control;
            return controls.TryGetValue(Convert.ToInt32(id), out control) ? control : null;
        }
    }

    public class CommandBars
    {
        public CommandBars() { ActiveMenuBar = new CommandBar(); }
        public CommandBar ActiveMenuBar { get; private set; }
    }

    /// <summary>
    /// What every host program shares: its command bars and the document events it raises to a
    /// loaded add-in (open, activate, before save, before close).
    /// </summary>
    public abstract class HostApplicationBase
    {
        protected HostApplicationBase()
        {
            CommandBars = new CommandBars();
            CommandBars.ActiveMenuBar.Add(3, () => { object doc = ActiveDocumentObject; if (doc != null) SaveDocument(doc, false); });
            CommandBars.ActiveMenuBar.Add(19, () => { });
            CommandBars.ActiveMenuBar.Add(22, () => { object doc = ActiveDocumentObject; if (doc != null) Paste(doc); });
        }
        public CommandBars CommandBars { get; private set; }
        public string Version { get; set; } = "16.0";
        protected abstract object ActiveDocumentObject { get; }
        protected abstract void WriteDocument(object document);
        /// <summary>Adds pasted content at the end of the document; a host without a text body ignores it.</summary>
        protected virtual void InsertContent(object document, string content) { }
        /// <summary>Adds a pasted picture (PNG); a host with a text body gets it as a PNG data address on a line of its own.</summary>
        protected virtual void InsertPicture(object document, byte[] png)
        {
            InsertContent(document, Environment.NewLine + "data:image/png;base64," + Convert.ToBase64String(png) + Environment.NewLine);
        }

        /// <summary>
        /// Paste: the clipboard's picture (its PNG format, else its bitmap) or text goes into the
        /// document.
        /// </summary>
        private void Paste(object document)
        {
            var png = new MemoryStream();
            var stream = Clipboard.GetData("PNG") as Stream;
            Image picture = stream == null ? Clipboard.GetImage() : null;
            if (stream != null)
            {
                if (stream.CanSeek) stream.Position = 0;
                stream.CopyTo(png);
            }
            else if (picture != null)
                picture.Save(png, ImageFormat.Png);
            if (png.Length > 0)
            {
                InsertPicture(document, png.ToArray());
            }
            else if (Clipboard.ContainsText())
            {
                InsertContent(document, Clipboard.GetText());
            }
        }

        /// <summary>
        /// A built-in command is about to run, by its ribbon idMso and its command-bar id; a loaded
        /// add-in that repurposes it answers true to cancel it.
        /// </summary>
        public event Func<string, int, bool> BuiltInCommand;

        /// <summary>
        /// The user's Save button: the add-ins hear the FileSave command (built-in control 3) first;
        /// unless one cancels it, the active document is saved.
        /// </summary>
        public bool ClickSave()
        {
            var h = BuiltInCommand;
            if (h != null) foreach (Func<string, int, bool> f in h.GetInvocationList()) if (f("FileSave", 3)) return false;
            object doc = ActiveDocumentObject;
            return doc != null && SaveDocument(doc, false);
        }

        public event Action<object> DocumentOpened;
        public event Action<object> DocumentActivated;
        /// <summary>document, save-as dialog wanted, cancel (set by a handler).</summary>
        public event Func<object, bool, bool> DocumentBeforeSave;
        public event Func<object, bool> DocumentBeforeClose;

        protected void RaiseOpened(object document) { var h = DocumentOpened; if (h != null) h(document); }
        public void RaiseActivated(object document) { var h = DocumentActivated; if (h != null) h(document); }

        /// <summary>Saves as Office does: the add-in may cancel it first.</summary>
        public bool SaveDocument(object document, bool saveAsUI)
        {
            var h = DocumentBeforeSave;
            if (h != null) foreach (Func<object, bool, bool> f in h.GetInvocationList()) if (f(document, saveAsUI)) return false;
            WriteDocument(document);
            return true;
        }

        protected bool CancelClose(object document)
        {
            var h = DocumentBeforeClose;
            if (h != null) foreach (Func<object, bool> f in h.GetInvocationList()) if (f(document)) return true;
            return false;
        }
    }
}
