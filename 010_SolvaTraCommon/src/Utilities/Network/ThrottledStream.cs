/*
 * Wraps a stream and slows reads and writes so the average rate since the last rate change stays
 * under a limit. Each direction has its own clock and byte counter; after each inner read or write
 * the count is compared with the time those bytes should take at the limit, and the calling thread
 * sleeps off the difference. Disposing disposes the inner stream and raises StreamDisposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SolvaTra.Common.Utilities.Network
{
    /// <summary>
    /// A stream wrapper that keeps reads and writes under a rate in bytes per second (0 or less:
    /// no limit). The rates may change while the stream is in use.
    /// </summary>
    public class ThrottledStream : Stream
    {
        private readonly Stream _baseStream;
        /// <summary>
        /// Started with the wrapper, so idle time counts towards the allowance: after ten idle
        /// seconds, ten seconds' worth of bytes passes without waiting.
        /// </summary>
        private readonly Stopwatch _readClock = Stopwatch.StartNew();
        private readonly Stopwatch _writeClock = Stopwatch.StartNew();
        /// <summary>
        /// Read and written with Interlocked since the setters may run on a thread other than the
        /// one moving data.
        /// </summary>
        private long _maxDownloadRate;
        private long _maxUploadRate;
        private long _bytesRead;
        private long _bytesWritten;

        public ThrottledStream(Stream baseStream, long maxDownloadRate, long maxUploadRate)
        {
            _baseStream = baseStream;
            _maxDownloadRate = maxDownloadRate;
            _maxUploadRate = maxUploadRate;
        }

        /// <summary>
        /// Raised once, when the stream is disposed.
        /// </summary>
        public event Action<ThrottledStream> StreamDisposed;

        public override bool CanRead
        {
            get { return _baseStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return _baseStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _baseStream.CanWrite; }
        }

        public override long Length
        {
            get { return _baseStream.Length; }
        }

        public override long Position
        {
            get { return _baseStream.Position; }
            set { _baseStream.Position = value; }
        }

        public void SetMaxDownloadRate(long bytesPerSecond)
        {
            Interlocked.Exchange(ref _maxDownloadRate, bytesPerSecond);
            // Restarting clock and counter measures the new limit from zero; otherwise bytes moved
            // under the old limit would be judged by the new one, giving a long sleep when the
            // limit drops.
            _readClock.Restart();
            _bytesRead = 0;
        }

        public void SetMaxUploadRate(long bytesPerSecond)
        {
            Interlocked.Exchange(ref _maxUploadRate, bytesPerSecond);
            _writeClock.Restart();
            _bytesWritten = 0;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // The sleep follows the read, so one large read still returns at once and the delay
            // falls before the next call.
            int read = _baseStream.Read(buffer, offset, count);
            _bytesRead += read;
            Throttle(_bytesRead, Interlocked.Read(ref _maxDownloadRate), _readClock);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _baseStream.Write(buffer, offset, count);
            _bytesWritten += count;
            Throttle(_bytesWritten, Interlocked.Read(ref _maxUploadRate), _writeClock);
        }

        public override void Flush()
        {
            _baseStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _baseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _baseStream.SetLength(value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _baseStream.Dispose();
                var handler = StreamDisposed;
                // Clearing the event before raising it means a second Dispose raises nothing.
                StreamDisposed = null;
                if (handler != null)
                {
                    handler(this);
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sleeps until the bytes moved since the clock started fit under the rate.
        /// </summary>
        private static void Throttle(long bytes, long maxRate, Stopwatch clock)
        {
            if (maxRate <= 0)
            {
                return;
            }

            // With a limit of 1000 B/s and 5000 bytes counted after 2000 ms, the expected time is
            // 5000 ms and the thread sleeps 3000 ms; when the stream is behind schedule nothing
            // waits.
            long expectedMilliseconds = bytes * 1000 / maxRate;
            long wait = expectedMilliseconds - clock.ElapsedMilliseconds;
            if (wait > 0)
            {
                // Clamped so the cast to int can't wrap on very long waits.
                Thread.Sleep((int)Math.Min(wait, int.MaxValue));
            }
        }
    }
}
