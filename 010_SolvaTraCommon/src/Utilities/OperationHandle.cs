/*
 * Tracks the progress of a long operation as a fraction from 0 to 1, plus a cancel flag, and
 * raises events when either changes. StartProgressSubRange pushes a start and a scale onto two
 * parallel lists, so a nested step can report its own 0 to 1 progress. ReportProgress maps that
 * value into the innermost range. Disposing the returned handle pops the range again, so handles
 * must be disposed in reverse order of creation, each once. Cancel sets the flag and raises
 * Canceled on a queued work item, not on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    public sealed class OperationHandle : IOperationHandle
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _isCanceled;
        public event Action Canceled;

        private double _progress;
        public event Action<double> ProgressUpdate;

        /// <summary>
        /// Parallel stacks: entry k holds the overall progress where range k began and its size
        /// relative to the whole operation. Both lists are created by the first sub-range and stay
        /// null until then.
        /// </summary>
        private List<double> _progressRangeStart, _progressRangeMultiplier;

        public double Progress { get { return _progress; } }
        public bool IsCanceled { get { return _isCanceled; } }

        public void ReportProgress(double progress)
        {
            // Out-of-range values are only logged; they are still scaled and applied below.
            if(progress < 0 || progress > 1)
            {
                _log.WarnFormat("Report progress outside legal range [{0}]: {1}", progress, new System.Diagnostics.StackTrace());
            }

            double start = 0, multiplier = 1;
            if(_progressRangeMultiplier != null && _progressRangeMultiplier.Count > 0)
            {
                start = _progressRangeStart[_progressRangeStart.Count - 1];
                multiplier = _progressRangeMultiplier[_progressRangeMultiplier.Count - 1];
            }
            // Example: a range of size 0.5 started at 0.2 maps a report of 0.4 to 0.2 + 0.5 * 0.4
            // = 0.4.
            _progress = start + multiplier * progress;
            if (ProgressUpdate != null) ProgressUpdate(_progress);
        }

        public IDisposable StartProgressSubRange(double size)
        {
            if (size <= 0 || size > 1)
            {
                _log.WarnFormat("Start progress sub range outside legal range [{0}]: {1}", size, new System.Diagnostics.StackTrace());
            }

            return new OperationSubRangeHandle(this, size);
        }

        private sealed class OperationSubRangeHandle : IDisposable
        {
            private readonly OperationHandle _opHandle;
            public OperationSubRangeHandle(OperationHandle opHandle, double subRange)
            {
                _opHandle = opHandle;
                if (opHandle._progressRangeStart == null)
                {
                    opHandle._progressRangeStart = new List<double>();
                    opHandle._progressRangeMultiplier = new List<double>();
                }
                if (opHandle._progressRangeMultiplier.Count > 0)
                {
                    // Nested sizes multiply: a 0.5 range opened inside a 0.5 range covers 0.25 of
                    // the whole operation, starting at the current progress.
                    subRange *= opHandle._progressRangeMultiplier[opHandle._progressRangeMultiplier.Count - 1];
                }
                opHandle._progressRangeStart.Add(opHandle._progress);
                opHandle._progressRangeMultiplier.Add(subRange);
            }

            public void Dispose()
            {
                // Removes the top entry whichever handle is disposed, so disposing out of order
                // unwinds the wrong range.
                _opHandle._progressRangeStart.RemoveAt(_opHandle._progressRangeStart.Count - 1);
                _opHandle._progressRangeMultiplier.RemoveAt(_opHandle._progressRangeMultiplier.Count - 1);
            }
        }

        public void Cancel()
        {
            _isCanceled = true;
            if (Canceled != null)
            {
                CommonUtils.QueueUserWorkItemSafe(_log, () =>
                {
                    // Checked again inside the work item because subscribers may detach before it
                    // runs.
                    if (Canceled != null)
                    {
                        Canceled();
                    }
                });
            }
        }
    }
}
