// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): a mail item with its
// body and its attachments as files in memory.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Keeps a mail item's body and attachments in memory: Add reads a file's bytes, SaveAsFile
    /// writes them back, and Remove renumbers the remaining attachments from 1.
    /// </summary>
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }

    public class Attachment
    {
        private readonly byte[] content;
        public Attachment(string fileName, byte[] content) { FileName = fileName; this.content = content; }
        public string FileName { get; private set; }
        /// <summary>1-based position in the mail's attachments.</summary>
        public int Index { get; internal set; }
        public void SaveAsFile(string path) { File.WriteAllBytes(path, content); }
    }

    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> items = new List<Attachment>();
        public int Count { get { return items.Count; } }
        public Attachment Add(string path)
        {
            var a = new Attachment(Path.GetFileName(path), File.ReadAllBytes(path)) { Index = items.Count + 1 };
            items.Add(a);
            return a;
        }
        public void Remove(int index)
        {
            items.RemoveAt(index - 1);
            for (int i = 0; i < items.Count; i++) items[i].Index = i + 1;
        }
        public IEnumerator GetEnumerator() { return items.ToArray().GetEnumerator(); }
    }

    public class MailItem
    {
        public MailItem() { Attachments = new Attachments(); }
        public Attachments Attachments { get; private set; }
        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatHTML;
        public string HTMLBody { get; set; } = "<html><body></body></html>";
        public string Body { get; set; } = string.Empty;
    }
}
