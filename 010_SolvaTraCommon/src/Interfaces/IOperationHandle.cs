/*
 * Handle for reporting progress and cancelling long operations.
 */
using System;

namespace SolvaTra.Common.Interfaces
{
	public interface IOperationHandle
	{
		event Action Canceled;
		event Action<double> ProgressUpdate;
		double Progress { get; }
		bool IsCanceled { get; }
		void ReportProgress(double progress);
		/// <summary>
		/// The returned IDisposable lets a using block scope each sub-range.
		/// </summary>
		IDisposable StartProgressSubRange(double size);
		void Cancel();
	}
}
