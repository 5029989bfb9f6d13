// Stand-in for the Word and PowerPoint object models (Microsoft.Office.Interop.Word,
// Microsoft.Office.Interop.PowerPoint): in-memory hosts whose documents and presentations are
// text files opened and saved as they are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public class Window
    {
        public bool EnvelopeVisible { get; set; }
    }

    public class Windows
    {
        private readonly _Application app;
        internal Windows(_Application app) { this.app = app; }
        public int Count { get { return app.Documents.Count; } }
    }

    public class _Application : HostApplicationBase
    {
        internal readonly List<Document> Documents = new List<Document>();
        public _Application() { Windows = new Windows(this); ActiveWindow = new Window(); }
        public string Build { get; set; } = "16.0.4266";
        public Document ActiveDocument { get; internal set; }
        public Windows Windows { get; private set; }
        public Window ActiveWindow { get; private set; }
        protected override object ActiveDocumentObject { get { return ActiveDocument; } }
        protected override void WriteDocument(object document) { var d = (Document)document; File.WriteAllText(d.FullName, d.Content); }
        protected override void InsertContent(object document, string content) { var d = (Document)document; d.Content += content; d.Saved = false; }

        /// <summary>Opens a document file (its text is the content).</summary>
        public Document Open(string path)
        {
            var doc = new Document(this, Path.GetFullPath(path)) { Content = File.ReadAllText(path) };
            Documents.Add(doc);
            ActiveDocument = doc;
            RaiseOpened(doc);
            RaiseActivated(doc);
            return doc;
        }
        internal bool Closing(Document doc) { return CancelClose(doc); }
    }

    public class Application : _Application { }

    public class Document
    {
        private readonly _Application app;
        internal Document(_Application app, string fullName) { this.app = app; FullName = fullName; }
        public string FullName { get; private set; }
        public string Name { get { return Path.GetFileName(FullName); } }
        public string Content { get; set; } = string.Empty;
        public bool ReadOnly { get; set; }
        public bool Saved { get; set; } = true;
        public void Save() { app.SaveDocument(this, false); }
        public void Close(object saveChanges = null, object format = null, object route = null)
        {
            if (app.Closing(this)) return;
            app.Documents.Remove(this);
            if (app.ActiveDocument == this) app.ActiveDocument = app.Documents.LastOrDefault();
        }
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public class _Application : HostApplicationBase
    {
        internal readonly List<Presentation> Presentations = new List<Presentation>();
        public string Build { get; set; } = "16.0.4266";
        public Presentation ActivePresentation { get; internal set; }
        protected override object ActiveDocumentObject { get { return ActivePresentation; } }
        protected override void WriteDocument(object document) { var p = (Presentation)document; File.WriteAllText(p.FullName, p.Content); }
        protected override void InsertContent(object document, string content) { var p = (Presentation)document; p.Content += content; p.Saved = MsoTriState.msoFalse; }

        public Presentation Open(string path)
        {
            var p = new Presentation(this, Path.GetFullPath(path)) { Content = File.ReadAllText(path) };
            Presentations.Add(p);
            ActivePresentation = p;
            RaiseOpened(p);
            RaiseActivated(p);
            return p;
        }
        internal bool Closing(Presentation p) { return CancelClose(p); }
    }

    public class Application : _Application { }

    public class Presentation
    {
        private readonly _Application app;
        internal Presentation(_Application app, string fullName) { this.app = app; FullName = fullName; }
        public string FullName { get; private set; }
        public string Name { get { return Path.GetFileName(FullName); } }
        public string Content { get; set; } = string.Empty;
        public MsoTriState Saved { get; set; } = MsoTriState.msoTrue;
        public MsoTriState ReadOnly { get; set; } = MsoTriState.msoFalse;
        public void Save() { app.SaveDocument(this, false); }
        public void Close()
        {
            if (app.Closing(this)) return;
            app.Presentations.Remove(this);
            if (app.ActivePresentation == this) app.ActivePresentation = app.Presentations.LastOrDefault();
        }
    }
}
