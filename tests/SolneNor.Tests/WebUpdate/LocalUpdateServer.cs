/*
 * Serves in-memory text files over HTTP on a loopback port for the update tests. The constructor
 * takes a free port, registers BaseUrl as the only prefix, starts HttpListener and runs the Serve
 * loop on the thread pool. Files added by the test with Serve(path, content) go into a
 * ConcurrentDictionary, so the loop can read while the test adds. A request path is matched
 * without its leading slash, so Serve("analyzer.xml", …) answers BaseUrl + "analyzer.xml".
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SolneNor.Tests.WebUpdate
{
    /// <summary>
    /// Test helper: plays the update server on 127.0.0.1 (random free port) and serves the files the test hands it;
    /// any other path answers 404. Stopped by Dispose.
    /// </summary>
    internal sealed class LocalUpdateServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, string> files = new ConcurrentDictionary<string, string>();
        private readonly Task loop;

        public LocalUpdateServer()
        {
            // Port has to be set first, because BaseUrl is built from it.
            Port = FreePort();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            loop = Task.Run(Serve);
        }

        public int Port { get; }

        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        public void Serve(string path, string content)
        {
            files[path] = content;
        }

        /// <summary>
        /// A loopback port nothing listens on (for the unreachable-server case).
        /// </summary>
        public static int FreePort()
        {
            // Port 0 makes the system pick a free port; stopping the probe frees it again for the
            // caller.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // GetContextAsync throws once Dispose closes the listener, and returning here
                    // ends the loop.
                    return;
                }

                // Disposing the response sends it; an unknown path gets status 404 with an empty
                // body.
                using (var response = context.Response)
                {
                    if (files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out string content))
                    {
                        byte[] body = Encoding.UTF8.GetBytes(content);
                        response.ContentType = "text/xml; charset=utf-8";
                        // The length is the UTF-8 byte count, which can exceed the character
                        // count.
                        response.ContentLength64 = body.Length;
                        response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
            // Waits up to 5 seconds for the loop to end after the close.
            loop.Wait(TimeSpan.FromSeconds(5));
        }
    }
}
