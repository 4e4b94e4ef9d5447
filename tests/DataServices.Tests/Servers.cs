/*
 * Provides the local servers the export tests talk to. HttpStub listens on a free loopback port,
 * records every request with a copy of its headers and body, and answers each with the reply
 * function and one fixed status. FtpServer runs pyftpdlib as a child process that serves a fresh
 * temp folder with write access. Both pick their ports through FreePort and stop on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DataServices.Tests
{
    /// <summary>HTTP on 127.0.0.1: records each request and answers with Reply(request, body).</summary>
    public sealed class HttpStub : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public readonly List<(string Method, string Path, WebHeaderCollection Headers, string Body)> Requests = new List<(string, string, WebHeaderCollection, string)>();
        /// <summary>
        /// Field initializers run before the constructor body, so Url is ready when it is added as
        /// the listener prefix.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";

        public HttpStub(Func<HttpListenerRequest, string, string> reply, int status = 200)
        {
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // Closing the listener in Dispose makes GetContext throw, which ends the
                    // thread.
                    try { ctx = _listener.GetContext(); } catch { return; }
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    // Headers are copied into a new collection so they stay readable after the
                    // response is closed.
                    var headers = new WebHeaderCollection();
                    headers.Add(ctx.Request.Headers);
                    lock (Requests) Requests.Add((ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, headers, body));
                    byte[] answer = Encoding.UTF8.GetBytes(reply(ctx.Request, body) ?? "");
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = "text/plain; charset=utf-8";
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free loopback port, which is read back and
        /// released for the caller.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();
    }

    /// <summary>pyftpdlib (Debian python3-pyftpdlib) on 127.0.0.1, a free port, user "ds"/"pw", writable Dir.</summary>
    public sealed class FtpServer : IDisposable
    {
        readonly Process _process;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "dsftp" + Guid.NewGuid().ToString("N"));
        public readonly string Url;
        public const string User = "ds", Password = "pw";

        public FtpServer()
        {
            Directory.CreateDirectory(Dir);
            int port = HttpStub.FreePort();
            Url = "ftp://127.0.0.1:" + port;
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {port} -u {User} -P {Password} -d {Dir} -w") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            _process.ErrorDataReceived += (s, e) => { };
            // Both output streams are read asynchronously so the child process cannot block on a
            // full pipe.
            _process.BeginErrorReadLine();
            _process.BeginOutputReadLine();
            // Up to 100 connection attempts 100 ms apart, about 10 seconds, before giving up.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; } catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("pyftpdlib did not start");
        }

        public void Dispose()
        {
            try { _process.Kill(); _process.WaitForExit(5000); } catch { }
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
