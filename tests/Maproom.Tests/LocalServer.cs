/*
 * Runs an HTTP listener on a free loopback port and counts requests. A background thread answers
 * each request with the status and body that the handler returns.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Maproom.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 for the jobs whose url comes from data; handler answers each
    /// request with a status, a body and a content type.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public string Url { get; }
        public int Requests;

        public LocalServer(Func<HttpListenerRequest, Tuple<int, byte[]>> handler)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the OS choose a free port; the probe is stopped so that HttpListener can
            // bind the same one.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Dispose closes the listener, which makes GetContext throw, and that ends the
                    // loop and the thread.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    // Interlocked is used because the test thread reads Requests while this thread
                    // writes it.
                    Interlocked.Increment(ref Requests);
                    Tuple<int, byte[]> answer = handler(context.Request);
                    context.Response.StatusCode = answer.Item1;
                    context.Response.ContentLength64 = answer.Item2.Length;
                    context.Response.OutputStream.Write(answer.Item2, 0, answer.Item2.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
