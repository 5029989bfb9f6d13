/*
 * Builds a multipart/form-data body from text fields and files and writes it into a request
 * stream. AddField and AddFile queue parts in order with their header bytes made at once;
 * GetLength sums the same bytes FillStream later writes, so a caller can set Content-Length before
 * calling FillStream. File contents are read only while writing, in 8 KB blocks, and progress is
 * the share of that total written so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// A multipart/form-data request body made of text fields and files. The body is written
    /// straight into the request stream, reporting progress as file bytes go out.
    /// </summary>
    public class MultiPartsData
    {
        /// <summary>
        /// Ten dashes and the 32 hex digits of a new GUID, so each instance uses a boundary of its
        /// own.
        /// </summary>
        private readonly string _boundary = "----------" + Guid.NewGuid().ToString("N");
        private readonly List<Part> _parts = new List<Part>();

        /// <summary>
        /// The request's Content-Type, boundary included.
        /// </summary>
        public string ContentType
        {
            get { return "multipart/form-data; boundary=" + _boundary; }
        }

        public void AddField(string name, string value)
        {
            // A null value goes out as an empty field.
            _parts.Add(new Part(Header(name, null, null), Encoding.UTF8.GetBytes(value ?? string.Empty), null));
        }

        public void AddFile(string name, string filePath, string contentType)
        {
            // Only the file's name goes into the header; the path is kept so the file is read
            // while writing, and a missing content type is sent as application/octet-stream.
            _parts.Add(new Part(Header(name, Path.GetFileName(filePath), contentType ?? "application/octet-stream"), null, filePath));
        }

        /// <summary>
        /// The body's length in bytes.
        /// </summary>
        public long GetLength()
        {
            // Each part counts its header, its content and the CRLF that ends it, and one footer
            // closes the body; a field with a 50-byte header and 5 bytes of data counts 57.
            return _parts.Sum(part => (long)part.Header.Length + part.ContentLength + 2) + Footer.Length;
        }

        public void FillStream(Stream stream, IOperationHandle operationHandle)
        {
            long total = GetLength();
            long written = 0;
            byte[] buffer = new byte[8192];
            foreach (Part part in _parts)
            {
                // A canceled handle stops before the next part, so the body then ends without its
                // footer and is shorter than GetLength.
                if (operationHandle.IsCanceled)
                {
                    return;
                }

                stream.Write(part.Header, 0, part.Header.Length);
                written += part.Header.Length;
                if (part.Data != null)
                {
                    stream.Write(part.Data, 0, part.Data.Length);
                    written += part.Data.Length;
                }
                else
                {
                    using (FileStream file = File.OpenRead(part.FilePath))
                    {
                        int read;
                        // The cancel check follows each read, so a block read after cancellation
                        // is not written.
                        while ((read = file.Read(buffer, 0, buffer.Length)) > 0 && !operationHandle.IsCanceled)
                        {
                            stream.Write(buffer, 0, read);
                            written += read;
                            // Only file blocks report progress: with a total of 100,000 and 200
                            // header bytes already written, the first 8192-byte block reports 8392
                            // / 100000, about 0.084.
                            operationHandle.ReportProgress(written / (double)total);
                        }
                    }
                }

                stream.Write(NewLine, 0, NewLine.Length);
                written += NewLine.Length;
            }

            stream.Write(Footer, 0, Footer.Length);
            operationHandle.ReportProgress(1);
        }

        private static readonly byte[] NewLine = Encoding.ASCII.GetBytes("\r\n");

        private byte[] Footer
        {
            get { return Encoding.ASCII.GetBytes("--" + _boundary + "--\r\n"); }
        }

        /// <summary>
        /// The header is the boundary line, the Content-Disposition line, an optional Content-Type
        /// line and the empty line that separates it from the content.
        /// </summary>
        private byte[] Header(string name, string fileName, string contentType)
        {
            var header = new StringBuilder();
            header.Append("--").Append(_boundary).Append("\r\n");
            header.Append("Content-Disposition: form-data; name=\"").Append(name).Append('"');
            if (fileName != null)
            {
                header.Append("; filename=\"").Append(fileName).Append('"');
            }

            header.Append("\r\n");
            if (contentType != null)
            {
                header.Append("Content-Type: ").Append(contentType).Append("\r\n");
            }

            header.Append("\r\n");
            return Encoding.UTF8.GetBytes(header.ToString());
        }

        private sealed class Part
        {
            public Part(byte[] header, byte[] data, string filePath)
            {
                Header = header;
                Data = data;
                FilePath = filePath;
            }

            public byte[] Header { get; private set; }

            public byte[] Data { get; private set; }

            public string FilePath { get; private set; }

            public long ContentLength
            {
                // A file part's length is the file's size at the time of the call, so the file
                // must keep its size between GetLength and the writing.
                get { return Data != null ? Data.Length : new FileInfo(FilePath).Length; }
            }
        }
    }
}
