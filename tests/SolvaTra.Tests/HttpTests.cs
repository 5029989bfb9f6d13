/*
 * Exercises the callback-based helpers of AsyncHttpRequest against an HttpListener that the
 * constructor starts on a free loopback port. xUnit builds a new instance for each test, so each
 * test gets its own server and temp folder, and Dispose removes both. Serve maps paths to
 * behaviours: /echo returns the request body, /json a fixed object, /missing 404, /file an
 * attachment name, and any /slow path waits 3 s first. Call turns each callback into a blocking
 * result with a limit of 10 s, so a callback that never fires fails the assertion instead of
 * hanging.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolvaTra.Common.Utilities;
using Xunit;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public sealed class HttpTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;
        /// <summary>
        /// The folder name is unique for each instance, so tests do not share files.
        /// </summary>
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "http" + Guid.NewGuid().ToString("N"));

        public HttpTests()
        {
            // Callbacks run on pool threads, which work left by other tests may hold; requests to
            // the test server must not queue behind connections earlier tests left open.
            ThreadPool.SetMinThreads(32, 32);
            ServicePointManager.DefaultConnectionLimit = 32;
            // Port 0 lets the system choose a free port, and the probe is stopped so the listener
            // can bind to it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            _listener.Prefixes.Add(_url);
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // GetContext throws once Dispose closes the listener, and the outer catch
                        // then ends the loop.
                        HttpListenerContext c = _listener.GetContext();
                        // A thread of its own per request: pool threads may be held by other work.
                        new Thread(() => { try { Serve(c); c.Response.Close(); } catch (Exception) { } }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            Directory.CreateDirectory(_temp);
        }

        public void Dispose()
        {
            _listener.Close();
            // An IOException from files still open is ignored, so leftover temp files do not fail
            // the test.
            try { Directory.Delete(_temp, true); } catch (IOException) { }
        }

        private void Serve(HttpListenerContext c)
        {
            string p = c.Request.Url.AbsolutePath;
            // Any path that starts with /slow, including /slow.png, waits 3 s. That is longer than
            // both the timeout and the cancel delay used below.
            if (p.StartsWith("/slow")) Thread.Sleep(3000);
            var body = new MemoryStream();
            (p == "/echo" ? c.Request.InputStream : new MemoryStream(Encoding.UTF8.GetBytes(p == "/json" ? "{\"n\":5,\"s\":\"x\"}" : "hello"))).CopyTo(body);
            // A 404 response still carries the hello body, which the error callback receives as
            // text.
            if (p == "/missing") c.Response.StatusCode = 404;
            if (p == "/file") c.Response.AddHeader("Content-Disposition", "attachment; filename=\"r.pdf\"");
            body.WriteTo(c.Response.OutputStream);
        }

        /// <summary>
        /// Start is handed a callback that completes the task. TrySetResult ignores every call
        /// after the first, so a second callback does not throw.
        /// </summary>
        private static T Call<T>(Action<Action<T>> start)
        {
            var done = new TaskCompletionSource<T>();
            start(x => done.TrySetResult(x));
            Assert.True(done.Task.Wait(10000));
            return done.Task.Result;
        }

        [Fact]
        public void GetsStringJsonAndFile()
        {
            // The nulls leave out the multipart body, the byte body and the operation handle. The
            // upload test fills those positions.
            Assert.Equal("hello", Call<string>(cb => AsyncHttpRequest.GetResponseString(WebRequest.Create(_url + "text"), null, null, null, cb)));
            JsonObject json = Call<JsonObject>(cb => AsyncHttpRequest.GetResponseJson(WebRequest.Create(_url + "json"), null, null, null, cb));
            // The JSON number comes back as a long, which is why the expected value is 5L.
            Assert.Equal(new object[] { 5L, "x" }, new object[] { json.TryGetLong("n"), json.TryGetString("s") });
            // The server's file name gives the extension.
            string path = Call<string>(cb => AsyncHttpRequest.GetResponseFile(WebRequest.Create(_url + "file"), null, null, Path.Combine(_temp, "a.tmp"), null, cb));
            // a.tmp keeps its base name but takes the extension of r.pdf, the name in the
            // Content-Disposition header.
            Assert.Equal(Path.Combine(_temp, "a.pdf"), path);
            Assert.Equal("hello", File.ReadAllText(path));
        }

        [Fact]
        public void PostsMultipartAndByteBodiesWithProgress()
        {
            string file = Path.Combine(_temp, "up.txt");
            File.WriteAllText(file, new string('z', 5000));
            var parts = new MultiPartsData();
            parts.AddField("k", "v");
            parts.AddFile("f", file, "text/plain");
            WebRequest request = WebRequest.Create(_url + "echo");
            request.Method = "POST";
            request.ContentType = parts.ContentType;
            var op = new OperationHandle();
            var progress = new List<double>();
            // Each progress value is collected through the handle's ProgressUpdate event.
            op.ProgressUpdate += progress.Add;

            string echoed = Call<string>(cb => AsyncHttpRequest.GetResponseString(request, parts, null, op, cb));
            Assert.Contains("name=\"k\"\r\n\r\nv\r\n", echoed);
            Assert.Contains("filename=\"up.txt\"\r\nContent-Type: text/plain\r\n\r\n" + new string('z', 5000) + "\r\n", echoed);
            // The byte count of the echoed body equals parts.GetLength(), so the declared length
            // matches what was sent.
            Assert.Equal(parts.GetLength(), Encoding.UTF8.GetByteCount(echoed));
            // Upload takes the first 80 %, the response the rest.
            Assert.Contains(0.8, progress);
            // The final progress reaches 1.0, checked to six decimal places.
            Assert.Equal(1.0, op.Progress, 6);

            request = WebRequest.Create(_url + "echo");
            request.Method = "POST";
            // A raw byte body with no multipart parts is echoed unchanged.
            Assert.Equal("body", Call<string>(cb => AsyncHttpRequest.GetResponseString(request, null, Encoding.UTF8.GetBytes("body"), null, cb)));
        }

        [Fact]
        public void ErrorsTimeoutAndCancelReachTheCaller()
        {
            // The error callback receives the exception and the response text. Passing the text on
            // shows that a 404 body still reaches the caller.
            object error = Call<object>(cb => AsyncHttpRequest.GetResponseString(WebRequest.Create(_url + "missing"), null, null, null, cb, (e, text) => cb(text)));
            Assert.Equal("hello", error);

            WebRequest slow = WebRequest.Create(_url + "slow");
            // Long enough that the request has started when the timer aborts it (Mono may lose the
            // completion of a request aborted while it starts).
            slow.Timeout = 800;
            // One stopwatch covers both the timeout and the cancel. Together they take about 1.3
            // s, while each one waiting for the server's 3 s sleep would exceed 2500 ms.
            var watch = Stopwatch.StartNew();
            Assert.IsType<WebException>(Call<object>(cb => AsyncHttpRequest.GetResponseString(slow, null, null, null, cb, (e, text) => cb(e))));

            var op = new OperationHandle();
            string dest = Path.Combine(_temp, "c.png");
            // The timer cancels the handle 500 ms in, while the server is still sleeping.
            using (new Timer(_ => op.Cancel(), null, 500, Timeout.Infinite))
                Assert.IsType<WebException>(Call<Exception>(cb => AsyncHttpRequest.DownloadFileAsync(new Uri(_url + "slow.png"), dest, op, cb)));
            Assert.True(watch.ElapsedMilliseconds < 2500);
            // A cancelled download leaves no file at the destination.
            Assert.False(File.Exists(dest));
        }
    }
}
