/*
 * Shows the users currently editing a file and refreshes that list whenever the lock manager
 * stored in the file's metadata reports a change. SetData passes the given objects to the base
 * panel and also subscribes to the lock manager. It does this at once if the "LockInfo" attribute
 * is present, or otherwise from a background task that polls until the attribute appears. Each
 * later change hands the new editors straight to the base SetData through
 * CommonUtilities.InvokeAction, with this panel as the target.
 */
using System;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Objects.DataSections;
using SolvaTra.Common.Log;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager.DataSections
{
    public class VelnoDorEditorsListPanel : ItemListPanel
    {
        #region Constructor

        public VelnoDorEditorsListPanel(
            Action<ISolvaTraObject> itemClickedAction, Type itemType) :
            base(itemClickedAction, itemType)
        { }

        public VelnoDorEditorsListPanel(
            Action<ISolvaTraObject> itemClickedAction, Type itemType, int maxItems) :
            base(itemClickedAction, itemType, maxItems)
        { }

        public VelnoDorEditorsListPanel(
            Action<ISolvaTraObject> itemClickedAction, Type itemType, int maxItems, int maxShownItems) :
            base(itemClickedAction, itemType, maxItems, maxShownItems)
        { }

        public VelnoDorEditorsListPanel(
            Action<ISolvaTraObject> itemClickedAction, Type itemType, int maxItems, int maxShownItems,
            string emptyString) :
            base(itemClickedAction, itemType, maxItems, maxShownItems, emptyString)
        { }

        #endregion

        #region Overrides of ItemListPanel

        /// <summary>
        /// With null metadata no lock manager is attached and only the given objects are shown. The
        /// result is always whatever the base SetData returns.
        /// </summary>
        protected override bool SetData(ISolvaTraObject[] objects, SolvaTraFileMetadata fileMetadata, ISolvaTraServiceProvider serviceProvider)
        {
            if (fileMetadata != null)
            {
                //
                // If the lock info isn't available yet, we wait for it in the background
                //

                if (!fileMetadata.Attributes.ContainsKey("LockInfo"))
                {
                    // The loop spins, calling DoEvents, until something else adds "LockInfo"; if
                    // it never appears, the task never ends and no handler is attached. Exceptions
                    // thrown in the task go to the second delegate, which only logs them.
                    AsyncRunner.RunAsync(
                        () =>
                        {
                            while (!fileMetadata.Attributes.ContainsKey("LockInfo"))
                            { System.Windows.Forms.Application.DoEvents(); }

                            this.SetupLockManager(fileMetadata, serviceProvider);
                        },
                        (o) => LoggerManager.Logger.Error("VelnoDorEditorsListPanel.SetData() - exc calling Async:" + o)
                    );
                }
                else
                {
                    SetupLockManager(fileMetadata, serviceProvider);
                }
            }

            // This runs on both paths, so the initial list is shown at once, while on the
            // background path the handler may be attached only after this returns.
            return base.SetData(objects, fileMetadata, serviceProvider);
        }

        /// <summary>
        /// Expects Attributes["LockInfo"] to hold an VelnoDorLockManager; any other type makes the
        /// cast throw. Each call adds another handler, so calling it twice for the same manager
        /// refreshes the list twice per change.
        /// </summary>
        private void SetupLockManager(SolvaTraFileMetadata o, ISolvaTraServiceProvider serviceProvider) 
        {
            VelnoDorLockManager lockManager = (VelnoDorLockManager)o.Attributes["LockInfo"];

            // The handler ignores the event's metadata argument and passes the captured metadata
            // o. It calls base.SetData directly, so the refresh does not re-enter this override
            // and attach yet another handler.
            lockManager.OnEditorsChanged +=
                (metadata, updatedEditors) =>
                    CommonUtilities.InvokeAction(this, () =>
                        base.SetData(updatedEditors, o, serviceProvider));
        }
        #endregion
    }
}
