/*
 * Shows a document's subscribers and keeps the list current by polling the service provider on a
 * timer. SetData records the shown contacts as a baseline, replaces any earlier timer with one
 * that fires every SubscribersUpdateInterval from settings, and hands the objects to the base
 * panel. On each tick the code fetches subscribers under m_lock and compares them by Id with the
 * baseline. If they differ, it stores them and redraws through base.SetData via
 * CommonUtilities.InvokeAction. Dispose stops the timer.
 */
using System;
using System.Linq;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.DataSections;
using SolvaTra.Common.Utilities;
using System.Threading;
using SolvaTra.Common.Log;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager.DataSections
{
    public class VelnoDorSubscribersListPanel : ItemListPanel
    {
        /// <summary>
        /// Serializes timer callbacks, which can overlap on a threading Timer, so that two ticks
        /// never compare and replace m_subscribers at the same time.
        /// </summary>
        private readonly object m_lock;
        private Timer updateThread;
        /// <summary>
        /// Baseline the next poll compares against; it is set by SetData and by each tick that
        /// finds a change.
        /// </summary>
        private SolvaTraContact[] m_subscribers;

        #region Constructor

        public VelnoDorSubscribersListPanel(
            Action<ISolvaTraObject> itemClickedAction, Type itemType) :
            base(itemClickedAction, itemType)
        {
            m_lock = new object();
        }

        public VelnoDorSubscribersListPanel(
            Action<ISolvaTraObject> itemClickedAction, Type itemType, int maxItems) :
            base(itemClickedAction, itemType, maxItems)
        {
            m_lock = new object();
        }

        public VelnoDorSubscribersListPanel(
            Action<ISolvaTraObject> itemClickedAction, Type itemType, int maxItems, int maxShownItems) :
            base(itemClickedAction, itemType, maxItems, maxShownItems)
        {
            m_lock = new object();
        }

        public VelnoDorSubscribersListPanel(
            Action<ISolvaTraObject> itemClickedAction, Type itemType, int maxItems, int maxShownItems,
            string emptyString) :
            base(itemClickedAction, itemType, maxItems, maxShownItems, emptyString)
        {
            m_lock = new object();
        }

        #endregion

        #region Overrides of ItemListPanel

        protected override bool SetData(ISolvaTraObject[] objects, SolvaTraFileMetadata fileMetadata, ISolvaTraServiceProvider serviceProvider)
        {
            // Becomes null when the objects are not an SolvaTraContact array;
            // HaveSubscribersChanged then treats the baseline as empty.
            this.m_subscribers = objects as SolvaTraContact[];
            TimeSpan interval =
                Properties.Settings.Default.SubscribersUpdateInterval;

            LoggerManager.Logger.Info("Setting up subscribers update thread with interval:" + interval);

            // Disposing the earlier timer keeps one poll loop per panel across repeated SetData
            // calls.
            if (updateThread != null)
            { updateThread.Dispose(); }

            // Due time and period are both the interval, so with 30 seconds the first check runs
            // 30 seconds after SetData and then every 30 seconds.
            updateThread = new Timer(
                state =>
                {
                    try
                    {
                        lock (this.m_lock)
                        {
                            LoggerManager.Logger.Info(
                                "Update Subscribers - Check to see if subscribers have been updated");

                            // Assumes the provider passed to SetData is an VelnoDorServiceProvider;
                            // any other type throws inside the try and is only logged.
                            SolvaTraContact[]  coll =
                                ((VelnoDorServiceProvider)serviceProvider).GetSubscribers(fileMetadata);

                            // A null result from GetSubscribers counts as unchanged, so the
                            // displayed list stays as it is.
                            if (this.HaveSubscribersChanged(coll))
                            {
                                LoggerManager.Logger.Info("Subscribers have changed! Update UI");
                                m_subscribers = coll;
                                // Calls base.SetData rather than this override, so a refresh does
                                // not reset the baseline from outside the lock or restart the
                                // timer.
                                CommonUtilities.InvokeAction(this, () =>
                                    base.SetData(coll, fileMetadata, serviceProvider));
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        LoggerManager.Logger.Error("Call to check subscribers failed:" + exc);
                    }
                }, null, interval, interval);

            return base.SetData(objects, fileMetadata, serviceProvider);
        }

        /// <summary>
        /// Clearing the field after disposing means a second Dispose call skips the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.updateThread != null)
            {
                this.updateThread.Dispose();
                this.updateThread = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true when the counts differ or any Id is on one side only; order is ignored.
        /// Baseline {1,2} against {2,1} gives false, and against {1,3} gives true because 2 is
        /// missing. Duplicates are not counted, so {1,1,2} against {1,2,2} gives false.
        /// </summary>
        private bool HaveSubscribersChanged(SolvaTraContact[] subscribers)
        {
            if (subscribers == null)
            { return false; }

            // Treating a missing baseline as empty means any non-empty result counts as a change,
            // while an empty result does not.
            if (m_subscribers == null)
            { m_subscribers = new SolvaTraContact[0]; }

            if (m_subscribers.Length != subscribers.Length)
            { return true; }

            if (m_subscribers.Any(
                    s1 => !subscribers.Any(s2 => s1.Id == s2.Id)) ||
                subscribers.Any(
                    s2 => !m_subscribers.Any(s1 => s1.Id == s2.Id)))
            { return true; }

            return false;
        }
        #endregion
    }
}
