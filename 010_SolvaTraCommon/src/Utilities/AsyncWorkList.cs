/*
 * Runs a list of asynchronous attempts one after another until one produces an acceptable result.
 * Each item is started with Validate as its completion callback. A result accepted by the success
 * predicate ends the run through the final callback with that item's state; a rejected result
 * starts the next item; running past the last item calls the fail callback with the last result.
 * An optional continue-running predicate can stop the run early with neither callback, and names
 * and states given to Add are kept by item index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    public class AsyncWorkList<T> : List<Action<Action<T>>>
    {
        private readonly ILog _log;

        public string Name { get; set; }

        private readonly Dictionary<int, string> _itemsNames = new Dictionary<int, string>();
        private readonly Dictionary<int, object> _itemsState = new Dictionary<int, object>();

        private readonly Action<T, object> _finalCallback;
        private readonly Action<T> _failCallback;
        private readonly Predicate<T> _predicate;
        private readonly Predicate<T> _continueRunningPredicate;

        private readonly Stopwatch _stopwatch = new Stopwatch();

        private int _runWorkIndex;
        private volatile bool _isWorking;

        public AsyncWorkList(
            ILog logger,
            Action<T, object> finalCallback,
            Action<T> failCallback,
            Predicate<T> predicate,
            Predicate<T> continueRunningPredicate = null)
        {
            _log = logger;
            _finalCallback = finalCallback;
            _failCallback = failCallback;
            _predicate = predicate;
            _continueRunningPredicate = continueRunningPredicate;
        }

        /// <summary>
        /// Names and states are keyed by the index the item is about to take; items added through
        /// the inherited List.Add have no stored name or state.
        /// </summary>
        public void Add(Action<Action<T>> item, string name, object state = null)
        {
            _itemsNames.Add(this.Count, name);
            _itemsState.Add(this.Count, state);
            base.Add(item);
        }

        /// <summary>
        /// Calls made while a run is in progress are ignored. The stopwatch is never reset, so
        /// times add up over repeated runs.
        /// </summary>
        public void RunWork()
        {
            if (this.Count > 0 && !_isWorking)
            {
                _runWorkIndex = 0;
                _isWorking = true;
                _stopwatch.Start();
                RunItem(default(T));
            }
        }

        /// <summary>
        /// If items call their callback synchronously, RunItem and Validate recurse on the same
        /// stack, one level per item.
        /// </summary>
        private void RunItem(T lastResult)
        {
            if (_runWorkIndex >= 0 && _runWorkIndex < this.Count)
            {
                this[_runWorkIndex].Invoke(Validate);
            }
            else
            {
                _stopwatch.Stop();
                _log.WarnFormat("[{0}] Work failed after {1} ms.", Name, _stopwatch.ElapsedMilliseconds);

                _failCallback(lastResult);
                _isWorking = false;
            }
        }

        /// <summary>
        /// The continue predicate is checked before the success predicate; when it returns false
        /// the run simply stops, with no final or fail callback. Example: with three items where
        /// only the third result passes the predicate, items 0 and 1 lead to RunItem for indexes 1
        /// and 2, and the final callback gets the third result and the state stored at index 2.
        /// </summary>
        private void Validate(T obj)
        {
            if (_continueRunningPredicate != null && !_continueRunningPredicate(obj))
            {
                _stopwatch.Stop();
                if (_log.IsDebugEnabled)
                {
                    string itemName = GetCurrentItemName();
                    _log.DebugFormat("[{0}] Work list item {1} result stopped the operation (Total work time of {2} ms).", Name, itemName, _stopwatch.ElapsedMilliseconds);
                }

                _isWorking = false;
            }
            else if (_predicate(obj))
            {
                _stopwatch.Stop();
                if (_log.IsDebugEnabled)
                {
                    string itemName = GetCurrentItemName();
                    _log.DebugFormat("[{0}] Work list item {1} succeeded (Total work time of {2} ms).", Name, itemName, _stopwatch.ElapsedMilliseconds);
                }

                object state = GetCurrentItemState();
                _finalCallback(obj, state);
                _isWorking = false;
            }
            else
            {
                _runWorkIndex++;
                RunItem(obj);
            }
        }

        private string GetCurrentItemName()
        {
            string itemName = _itemsNames.GetValue(_runWorkIndex);
            if (itemName.IsNullOrEmpty())
            {
                itemName = "index " + _runWorkIndex;
            }

            return itemName;
        }

        private object GetCurrentItemState()
        {
            return _itemsState.GetValue(_runWorkIndex);
        }
    }
}
