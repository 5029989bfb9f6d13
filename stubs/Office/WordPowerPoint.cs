// Stand-in for the Word and PowerPoint object models (Microsoft.Office.Interop.Word,
// Microsoft.Office.Interop.PowerPoint): in-memory hosts whose documents and presentations are
// text files opened and saved as they are; a presentation's slides are the lines of its text,
// each slide one shape holding the line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Imitates Word and PowerPoint hosts over plain text files: Open reads the whole file as
    /// content and raises the open and activate events, Save goes through the host's before-save
    /// handlers, Close asks the before-close handlers first, and a presentation's slides are
    /// rebuilt from its newline-split text each time they are read.
    /// </summary>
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
        /// <summary>
        /// Writing the file leaves Saved as it was, unlike Word, where a save sets Saved to true.
        /// </summary>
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
        /// <summary>
        /// The three arguments are ignored and nothing is saved, unlike Word, where SaveChanges
        /// decides whether changes are saved.
        /// </summary>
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
        internal Presentation(_Application app, string fullName) { this.app = app; FullName = fullName; Slides = new Slides(this); }
        public Slides Slides { get; private set; }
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

    /// <summary>The slides of a presentation, numbered from 1: the lines of its text.</summary>
    public class Slides : IEnumerable<Slide>
    {
        private readonly Presentation presentation;
        internal Slides(Presentation presentation) { this.presentation = presentation; }

        internal static List<string> LinesOf(string text)
        {
            return text.Length == 0 ? new List<string>() : text.TrimEnd('\n').Split('\n').ToList();
        }

        internal List<string> Lines
        {
            get { return LinesOf(presentation.Content); }
            set { presentation.Content = value.Count == 0 ? string.Empty : string.Join("\n", value) + "\n"; presentation.Saved = MsoTriState.msoFalse; }
        }

        public int Count { get { return Lines.Count; } }
        public Slide this[int index] { get { if (index < 1 || index > Count) throw new ArgumentOutOfRangeException("index"); return new Slide(this, index); } }

        /// <summary>Puts the slides SlideStart..SlideEnd (-1: the last) of a presentation file after slide Index (0: first); their count.</summary>
        public int InsertFromFile(string FileName, int Index, int SlideStart = 1, int SlideEnd = -1)
        {
            List<string> from = LinesOf(File.ReadAllText(FileName));
            int end = SlideEnd < 0 ? from.Count : Math.Min(SlideEnd, from.Count);
            List<string> inserted = from.Skip(SlideStart - 1).Take(end - SlideStart + 1).ToList();
            List<string> lines = Lines;
            lines.InsertRange(Index, inserted);
            Lines = lines;
            return inserted.Count;
        }

        public IEnumerator<Slide> GetEnumerator() { return Enumerable.Range(1, Count).Select(i => new Slide(this, i)).GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal void Delete(int index) { List<string> lines = Lines; lines.RemoveAt(index - 1); Lines = lines; }
    }

    public class Slide
    {
        private readonly Slides slides;
        /// <summary>
        /// Index and text are fixed when the slide is made, unlike PowerPoint, where SlideIndex
        /// follows later insertions and deletions.
        /// </summary>
        internal Slide(Slides slides, int index) { this.slides = slides; SlideIndex = index; Shapes = new Shapes(new Shape(new TextRange(slides.Lines[index - 1]))); }
        public int SlideIndex { get; private set; }
        public Shapes Shapes { get; private set; }
        public void Delete() { slides.Delete(SlideIndex); }
    }

    public class Shapes
    {
        private readonly Shape[] shapes;
        internal Shapes(params Shape[] shapes) { this.shapes = shapes; }
        public int Count { get { return shapes.Length; } }
        public Shape this[object index] { get { return shapes[Convert.ToInt32(index) - 1]; } }
    }

    public class Shape
    {
        internal Shape(TextRange text) { TextFrame = new TextFrame { TextRange = text }; }
        /// <summary>
        /// Always true in this stub, unlike PowerPoint, where shapes such as pictures have no text
        /// frame.
        /// </summary>
        public MsoTriState HasTextFrame { get { return MsoTriState.msoTrue; } }
        public TextFrame TextFrame { get; private set; }
    }

    public class TextFrame
    {
        public TextRange TextRange { get; internal set; }
    }

    public class TextRange
    {
        internal TextRange(string text) { Text = text; }
        public string Text { get; private set; }
    }
}
