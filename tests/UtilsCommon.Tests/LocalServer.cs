using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UtilsCommon.Tests {
    /// <summary>
    /// An HttpListener on 127.0.0.1 and a free port. It records each request with its body, then
    /// lets the test's handler write the answer.
    /// </summary>
    sealed class LocalServer : IDisposable {
        public readonly string Url;
        public readonly List<(HttpListenerRequest request, byte[] body)> Requests
                            = new List<(HttpListenerRequest, byte[])>();
        readonly HttpListener _listener = new HttpListener();

        public LocalServer(Action<HttpListenerResponse> answer) {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(() => {
                try {
                    while (true) {
                        var context = _listener.GetContext();
                        var body = new MemoryStream();
                        context.Request.InputStream.CopyTo(body);
                        lock (Requests) {
                            Requests.Add((context.Request, body.ToArray()));
                        }
                        answer(context.Response);
                        context.Response.Close();
                    }
                } catch (Exception) {
                    // The listener was closed.
                }
            });
        }

        public static void Text(HttpListenerResponse response, int code, string text) {
            response.StatusCode = code;
            response.OutputStream.Write(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// A port on 127.0.0.1 that nothing listens on once this returns.
        /// </summary>
        public static int FreePort() {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() {
            _listener.Close();
        }
    }
}
