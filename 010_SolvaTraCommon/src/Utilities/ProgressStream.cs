/*
 * Passes reads through to an inner stream and adds up the bytes they return, so a caller can poll
 * BytesRead for progress while another reads. It is read-only and forward-only: seeking, setting
 * the length and writing throw NotSupportedException. Disposing it disposes the inner stream.
 */
using System.IO;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// A read-through wrapper that counts the bytes read from the inner stream.
    /// </summary>
    public class ProgressStream : Stream
    {
        private readonly Stream _inner;

        public ProgressStream(Stream inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// Grows by each read's result; a read at end of stream adds zero.
        /// </summary>
        public long BytesRead { get; private set; }

        public override bool CanRead
        {
            get { return _inner.CanRead; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            // Still asks the inner stream, so a fraction of BytesRead over Length is only
            // available when the inner stream knows its length.
            get { return _inner.Length; }
        }

        public override long Position
        {
            // Counts from the wrapper's creation, not from the inner stream's position, so a fresh
            // wrapper reports 0 even over a stream already partly read.
            get { return BytesRead; }
            set { throw new System.NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = _inner.Read(buffer, offset, count);
            BytesRead += read;
            return read;
        }

        public override void Flush()
        {
            _inner.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new System.NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new System.NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new System.NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
