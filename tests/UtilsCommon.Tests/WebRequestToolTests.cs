/*
 * Runs WebRequestTool end to end against LocalServer, or against a raw TcpListener on the loopback
 * address. Each test builds a request with the chained setters, calls send(), and compares what
 * the server recorded with what was set and what the response object reports. The cases cover GET
 * and POST bodies, a proxy, gzip decoding, response interceptors together with reuse of the last
 * response, and failures that come back as status codes rather than exceptions.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace UtilsCommon.Tests {
    public class WebRequestToolTests {

        [Fact]
        public void GetSendsWhatWasSetAndReadsTheAnswer() {
            using var server = new LocalServer(r => LocalServer.Text(r, 200, "{\"a\":1}"));

            // setHeader("x-one") replaces X-One regardless of case, and removeHeader("X-GONE")
            // drops X-Gone, so only the final values reach the wire.
            var response = new WebRequestTool()
                .url(server.Url + "path?q=1")
                .get()
                .userAgent("tests/1")
                .accept("application/json")
                .addHeader("X-One", "1")
                .addHeader("X-Two", "2")
                .setHeader("x-one", "one")
                .addHeader("X-Gone", "3")
                .removeHeader("X-GONE")
                .send();

            var request = server.Requests.Single().request;
            Assert.Equal("GET", request.HttpMethod);
            // RawUrl keeps both the path and the query string as given to url().
            Assert.Equal("/path?q=1", request.RawUrl);
            Assert.Equal("tests/1", request.UserAgent);
            Assert.Equal("application/json", request.Headers["Accept"]);
            Assert.Equal("one", request.Headers["X-One"]);
            Assert.Equal("2", request.Headers["X-Two"]);
            Assert.Null(request.Headers["X-Gone"]);
            // The test sets no Charset header, yet the server receives one with the value UTF-8.
            Assert.Equal("UTF-8", request.Headers["Charset"]);

            Assert.Equal(200, response.httpCode());
            Assert.True(response.isSuccessful());
            Assert.Equal("{\"a\":1}", response.bodyString());
            // bodyJson parses the body, and its "a" member casts to the int 1.
            Assert.Equal(1, (int)response.bodyJson()["a"]);

            // HttpWebRequest sends no body with GET, so the body of get(body) is not written.
            var withBody = new WebRequestTool().url(server.Url)
                .get(WebRequestToolBody.createTextBody("q=1")).send();
            Assert.Equal(200, withBody.httpCode());
            // Requests[1] is the second request; it stays a GET even with a body attached.
            Assert.Equal("GET", server.Requests[1].request.HttpMethod);
        }

        [Fact]
        public void PostSendsEachBodyWithItsContentType() {
            using var server = new LocalServer(r => LocalServer.Text(r, 200, "ok"));
            // There is one text, one JSON and one byte body, and each carries its own content
            // type.
            var bodies = new[] {
                WebRequestToolBody.createTextBody("héllo"),
                WebRequestToolBody.createJsonBody("{\"b\":2}"),
                WebRequestToolBody.createBytesBody(new byte[] { 0, 1, 255 }),
            };

            foreach (var body in bodies) {
                Assert.Equal(200, new WebRequestTool().url(server.Url).post(body).send().httpCode());
            }

            Assert.Equal(3, server.Requests.Count);
            for (int i = 0; i < bodies.Length; i++) {
                Assert.Equal("POST", server.Requests[i].request.HttpMethod);
                // The Content-Type on the wire matches the body's contentType(), and the payload
                // matches byte for byte, including 0, 255 and the two-byte é.
                Assert.Equal(bodies[i].contentType(), server.Requests[i].request.ContentType);
                Assert.Equal(bodies[i].bytes(), server.Requests[i].body);
            }
        }

        [Fact]
        public async Task ProxyGetsTheAbsoluteUrlAndItsAnswerComesBack() {
            // A bare TcpListener on port 0 plays the proxy, so the test can read the raw request
            // line.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            var proxyPort = ((IPEndPoint)proxy.LocalEndpoint).Port;
            // Nothing listens on the target, so only the proxy can answer.
            var target = "http://127.0.0.1:" + LocalServer.FreePort() + "/target";
            // Reads the request line, skips header lines up to the blank one, then writes a fixed
            // answer whose Content-Length of 7 matches "proxied".
            var requestLine = Task.Run(() => {
                using var client = proxy.AcceptTcpClient();
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var first = reader.ReadLine();
                while (reader.ReadLine() != "") {
                }
                stream.Write(Encoding.ASCII.GetBytes(
                    "HTTP/1.1 200 OK\r\nContent-Length: 7\r\nConnection: close\r\n\r\nproxied"));
                return first;
            });

            var response = new WebRequestTool()
                .url(target).get().proxy("http://127.0.0.1:" + proxyPort).send();
            proxy.Stop();

            // Through a proxy, the request line carries the absolute target URL instead of just
            // the path.
            Assert.Equal("GET " + target + " HTTP/1.1", await requestLine);
            Assert.Equal(200, response.httpCode());
            Assert.Equal("proxied", response.bodyString());
        }

        [Fact]
        public void GzipAnswerReadsBackAsPlainText() {
            // The server gzips "plain text" and labels it with Content-Encoding, so reading it
            // back as "plain text" shows that useGzip decompressed it.
            using var server = new LocalServer(r => {
                var packed = new MemoryStream();
                using (var gzip = new GZipStream(packed, CompressionMode.Compress)) {
                    gzip.Write(Encoding.UTF8.GetBytes("plain text"));
                }
                r.AddHeader("Content-Encoding", "gzip");
                r.OutputStream.Write(packed.ToArray());
            });

            var response = new WebRequestTool().url(server.Url).get().useGzip().send();

            Assert.Equal("plain text", response.bodyString());
        }

        [Fact]
        public void InterceptorsRunInOrderOnlyOnNewResponses() {
            using var server = new LocalServer(r => LocalServer.Text(r, 200, "answer"));
            var seen = new List<string>();
            // The first interceptor records the body; the second replaces it, so order decides
            // what each one sees.
            var tool = new WebRequestTool().url(server.Url).get()
                .responseInterceptor(r => seen.Add(r.bodyString()))
                .responseInterceptor(r => r.bodyBytes(Encoding.UTF8.GetBytes("changed")));

            // seen gets "answer" because the recording interceptor runs before the body is
            // replaced.
            var first = tool.send();
            Assert.Equal("changed", first.bodyString());
            // A plain send() hands back the same response object without contacting the server or
            // running the interceptors again.
            Assert.Same(first, tool.send());
            Assert.Single(server.Requests);
            Assert.Equal(new[] { "answer" }, seen);

            // send(true) makes a new request, so the interceptors run a second time.
            var again = tool.send(true);
            Assert.NotSame(first, again);
            Assert.Equal(2, server.Requests.Count);
            Assert.Equal(new[] { "answer", "answer" }, seen);
        }

        [Fact]
        public void FailuresGiveCodesInsteadOfExceptions() {
            using var server = new LocalServer(r => LocalServer.Text(r, 404, "not here"));
            // A 404 still yields its code and body; bodyJson is null for a body that is not JSON.
            var notFound = new WebRequestTool().url(server.Url).get().send();
            Assert.Equal(404, notFound.httpCode());
            Assert.False(notFound.isSuccessful());
            Assert.Equal("not here", notFound.bodyString());
            Assert.Null(notFound.bodyJson());

            // Nothing listens on a port from FreePort, so the connection fails and gives code 0
            // with a null body.
            var closed = new WebRequestTool()
                .url("http://127.0.0.1:" + LocalServer.FreePort() + "/").get().send();
            Assert.Equal(0, closed.httpCode());
            Assert.False(closed.isSuccessful());
            Assert.Null(closed.bodyString());
            Assert.Null(closed.bodyJson());
        }

        [Fact]
        public void TimeoutShorterThanTheAnswerGivesCodeZero() {
            // The handler waits 2000 ms, which is far past the 300 ms timeout, so the request
            // gives code 0.
            using var server = new LocalServer(r => {
                Thread.Sleep(2000);
                LocalServer.Text(r, 200, "late");
            });

            var response = new WebRequestTool().url(server.Url).get().timeout(300).send();

            Assert.Equal(0, response.httpCode());
        }
    }
}
