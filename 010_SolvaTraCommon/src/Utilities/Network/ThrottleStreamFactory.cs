/*
 * Hands out ThrottledStream wrappers that share one download and one upload budget. The
 * constructor multiplies both rates by 1024 and floors them. Whenever a stream is created or
 * reports its disposal, the budget is split evenly across the streams still in the list. A lock on
 * the list guards both membership changes and the rate redistribution.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace SolvaTra.Common.Utilities.Network
{
    public class ThrottleStreamFactory
    {
        #region Fields

        private readonly List<ThrottledStream> throttledStreams;
        private readonly long maxDownloadRate;
        private readonly long maxUploadRate;

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ThrottleStreamFactory(double maxDownloadRate, double maxUploadRate)
        {
            throttledStreams = new List<ThrottledStream>();

            // The parameter is reused for the scaled value; for example 1.5 becomes 1536 before
            // the cast to long.
            maxUploadRate = Math.Floor(maxUploadRate * 1024.0);
            maxDownloadRate = Math.Floor(maxDownloadRate * 1024.0);

            this.maxUploadRate = (long)maxUploadRate;
            this.maxDownloadRate = (long)maxDownloadRate;
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream GetThrottledStream(Stream baseStream)
        {
            lock (throttledStreams)
            {
                var throttledStream = new ThrottledStream(baseStream, maxDownloadRate, maxUploadRate);

                // This subscription lets the factory drop the stream and rebalance the remaining
                // ones once it is disposed.
                throttledStream.StreamDisposed += HandleStreamDisposed;
                throttledStreams.Add(throttledStream);

                UpdateRates();

                return throttledStream;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleStreamDisposed(ThrottledStream throttledStream)
        {
            if (!throttledStreams.Contains(throttledStream))
            {
                return;
            }

            lock (throttledStreams)
            {
                // The unlocked check above is only a quick exit; this recheck under the lock stops
                // two threads from removing the same stream.
                if (!throttledStreams.Contains(throttledStream))
                {
                    return;
                }

                throttledStreams.Remove(throttledStream);
                UpdateRates();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateRates()
        {
            // Skipping an empty list avoids dividing by zero when the last stream is removed.
            if (throttledStreams.Count <= 0)
            {
                return;
            }

            // For example, 1536 across 3 streams gives 512 each, while 1000 across 3 gives 333
            // each, and the leftover 1 is never assigned.
            long dividedDownloadRate = (long)Math.Floor((double)maxDownloadRate / throttledStreams.Count);
            long dividedUploadRate = (long)Math.Floor((double)maxUploadRate / throttledStreams.Count);

            foreach (ThrottledStream throttledStream in throttledStreams)
            {
                throttledStream.SetMaxDownloadRate(dividedDownloadRate);
                throttledStream.SetMaxUploadRate(dividedUploadRate);
            }
        }

        #endregion
    }
}
