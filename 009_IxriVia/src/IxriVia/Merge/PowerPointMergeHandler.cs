using Microsoft.Office.Interop.PowerPoint;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;

namespace IxriVia.Merge
{
    public partial class PowerPointMergeHandler : IMergeHandler
    {
        /// <summary>
        /// Only the constructor assigns this, after a null check, so members may use it without
        /// their own null test.
        /// </summary>
        private Presentation presentation;

        public PowerPointMergeHandler(Presentation presentation)
        {
            ArgChecker.AssertArgNotNull(presentation, nameof(presentation));

            this.presentation = presentation;
        }

        /// <summary>
        /// Tells the SolvaTra framework what capabilities the MergeHandler have. This also
        /// affects how and when the various Merge functions will be called. 
        /// </summary>
        public MergeCapabilities Capabilities
        {
            get
            {
                // A fresh instance on every read, so a caller that changes the returned flags does
                // not affect later reads.
                var capabilities = new MergeCapabilities();

                capabilities.CanPreviewMerge = false;
                // With CanMerge false, only content replacement is offered, matching the null
                // returned by Merge.
                capabilities.CanAutoMerge = false;
                capabilities.CanReplaceContent = true;

                return capabilities;
            }
        }

        /// <summary>
        /// Merges the changes of a new version on top of the current file.
        /// 
        /// We don't support automatic merge, so no changes are returned.
        /// </summary>
        public IMergeChanges Merge(string newVersionPath)
        {
            return null;
        }

        /// <summary>
        /// Previews of a document are not supported.
        /// </summary>
        /// <returns>Always null</returns>
        public string Preview(string newVersionPath)
        {
            return null;
        }

        /// <summary>
        /// Nothing runs on save; the handler keeps no state of its own to write.
        /// </summary>
        public void OnSave()
        {

        }
    }
}
