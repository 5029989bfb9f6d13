using System;
using System.Diagnostics;
using System.Reflection;
using log4net;

namespace SolvaTra.Common.Logging
{
    /// <summary>
    /// Operation diagnostic context: times one named operation and, when disposed, logs one
    /// event carrying the Operation, SubOperation, OperationData, Successful and ExecutionTime
    /// properties (the columns BulkOperationDataBaseAppender writes). Set Successful before the
    /// end of the using block when the operation worked.
    /// </summary>
    public sealed class ODC : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly object _previousOperation;
        private bool _disposed;

        public ODC(string operation) : this(operation, null, null)
        {
        }

        public ODC(string operation, string subOperation, string operationData)
        {
            Operation = operation;
            SubOperation = subOperation;
            OperationData = operationData;
            _previousOperation = ThreadContext.Properties["Operation"];
            ThreadContext.Properties["Operation"] = operation;
        }

        public string Operation { get; private set; }

        public string SubOperation { get; set; }

        public string OperationData { get; set; }

        public bool Successful { get; set; }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _stopwatch.Stop();

            ThreadContext.Properties["SubOperation"] = SubOperation;
            ThreadContext.Properties["OperationData"] = OperationData;
            ThreadContext.Properties["Successful"] = Successful;
            ThreadContext.Properties["ExecutionTime"] = _stopwatch.ElapsedMilliseconds;
            try
            {
                _log.InfoFormat("Operation [{0}] {1} in {2} ms", Operation, Successful ? "succeeded" : "failed", _stopwatch.ElapsedMilliseconds);
            }
            finally
            {
                ThreadContext.Properties.Remove("SubOperation");
                ThreadContext.Properties.Remove("OperationData");
                ThreadContext.Properties.Remove("Successful");
                ThreadContext.Properties.Remove("ExecutionTime");
                ThreadContext.Properties["Operation"] = _previousOperation;
            }
        }
    }
}
