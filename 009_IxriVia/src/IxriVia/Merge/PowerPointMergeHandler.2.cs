using System;
using System.IO;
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

        public void ReplaceContent(string newVersionPath)
        {
            throw new NotSupportedException("The PowerPoint object model stand-in has no slides to replace: " + presentation.FullName);
        }

        public bool BeforeSave() { return false; }
        public void AfterSave() { OnSave(); }
        public IMergeSession StartBackgroundMergeSession(string newVersionPath) { return null; }
    }
}
