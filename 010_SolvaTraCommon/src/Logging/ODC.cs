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

        public ODC(string operation, string subOperation) : this(operation, subOperation, null)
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

        private bool _cancelled;

        /// <summary>The user called the operation off: logged as cancelled rather than failed.</summary>
        public void Cancel()
        {
            _cancelled = true;
        }

        /// <summary>Appends data (a value or a list of values) to OperationData, comma-separated.</summary>
        public void AddOperationData(object data)
        {
            string text = data is System.Collections.IEnumerable && !(data is string)
                ? string.Join(", ", System.Linq.Enumerable.Cast<object>((System.Collections.IEnumerable)data)) : Convert.ToString(data);
            OperationData = string.IsNullOrEmpty(OperationData) ? text : OperationData + ", " + text;
        }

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
                _log.InfoFormat("Operation [{0}] {1} in {2} ms", Operation, Successful ? "succeeded" : _cancelled ? "was cancelled" : "failed", _stopwatch.ElapsedMilliseconds);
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
