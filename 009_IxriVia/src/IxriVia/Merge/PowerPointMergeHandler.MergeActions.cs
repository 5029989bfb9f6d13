using System;
using System.Collections.Generic;
using System.IO;
using IxriVia.TaskPanes.PPT;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using SolvaTra.Common.Interfaces;

namespace IxriVia.Merge
{
    /// <summary>The members of the current IMergeHandler shape, on top of the older ones (Merge, Preview, OnSave).</summary>
    public partial class PowerPointMergeHandler
    {
        public bool AllowCoAuthoring { get { return !string.IsNullOrEmpty(BaseLineFilePath) && File.Exists(BaseLineFilePath); } }
        public string BaseLineFilePath { get; set; }
        public BaseLineVersionInfo BaseLineVersionInfo { get; set; }

        public void AutoMerge(string newVersionPath) { Merge(newVersionPath); }

        public void ManualMerge(string newVersionPath)
        {
            throw new NotSupportedException("PowerPoint presentations are not merged by hand: " + presentation.FullName);
        }

        /// <summary>
        /// The presentation's slides give way to the new version's; the conflicts pane lists the
        /// slides whose text differed. The file is written as it now stands, so it matches the
        /// version its side metadata will name.
        /// </summary>
        public void ReplaceContent(string newVersionPath)
        {
            Slides slides = presentation.Slides;
            int mine = slides.Count;
            int theirs = slides.InsertFromFile(newVersionPath, mine);
            var conflicts = new List<PowerPointConflictsTaskPane.Conflict>();
            for (int i = 1; i <= Math.Max(mine, theirs); i++)
            {
                string before = i <= mine ? SlideText(slides[i]) : string.Empty;
                string after = i <= theirs ? SlideText(slides[mine + i]) : string.Empty;
                if (before != after)
                {
                    conflicts.Add(new PowerPointConflictsTaskPane.Conflict(i, before + " -> " + after));
                }
            }
            for (int i = 0; i < mine; i++)
            {
                slides[1].Delete();
            }

            ServiceCore.SaveLocally(presentation);
            PowerPointConflictsTaskPane.SetConflicts(presentation, conflicts.ToArray());
        }

        private static string SlideText(Slide slide)
        {
            var texts = new List<string>();
            for (int i = 1; i <= slide.Shapes.Count; i++)
            {
                if (slide.Shapes[i].HasTextFrame == MsoTriState.msoTrue)
                {
                    texts.Add(slide.Shapes[i].TextFrame.TextRange.Text);
                }
            }
            return string.Join(" ", texts);
        }

        public bool BeforeSave() { return false; }
        public void AfterSave() { OnSave(); }
        public IMergeSession StartBackgroundMergeSession(string newVersionPath) { return null; }
    }
}
