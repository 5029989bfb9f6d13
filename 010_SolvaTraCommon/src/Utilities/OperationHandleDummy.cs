using System;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// The handle used when a caller passes none: it keeps the last progress, is never canceled
    /// and nobody listens to it.
    /// </summary>
    public sealed class OperationHandleDummy : IOperationHandle
    {
        public static readonly OperationHandleDummy Instance = new OperationHandleDummy();

        private OperationHandleDummy()
        {
        }

        public event Action Canceled
        {
            add { }
            remove { }
        }

        public event Action<double> ProgressUpdate
        {
            add { }
            remove { }
        }

        public double Progress { get; private set; }

        public bool IsCanceled
        {
            get { return false; }
        }

        public void ReportProgress(double progress)
        {
            Progress = progress;
        }

        public IDisposable StartProgressSubRange(double size)
        {
            return new SubRange();
        }

        public void Cancel()
        {
        }

        private sealed class SubRange : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
