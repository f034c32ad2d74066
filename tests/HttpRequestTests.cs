/*
 * Runs HttpRequest against local TestServer handlers that read the raw request text and reply with
 * fixed HTTP answers, so each test can check both what the client sent and what it made of the
 * reply. Every request goes through Create, which turns KeepAlive off. The cases cover GET and
 * POST, chunked bodies, redirects, an unusual status, Basic credentials, https2 over SSLStream,
 * proxies with CONNECT tunnels, and the Begin/End asynchronous pair.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WebLibrary;
using Xunit;

namespace Tests
{
	public class HttpRequestTests
	{
		/// <summary>
		/// The reply declares Content-Length 5 and then sends more bytes, so the body must be cut
		/// to "hello" by the length rather than read until the connection closes.
		/// </summary>
		private const string Hello = "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: 5\r\n\r\nhello, and bytes past the length";

		static HttpRequestTests()
		{
			HttpRequest.RegisterPrefixes();
		}

		private static HttpRequest Create(string URL)
		{
			HttpRequest request = (HttpRequest)WebRequest.Create(URL);
			// The GET test expects the Connection: Close header that comes with this setting.
			request.KeepAlive = false;
			return request;
		}

		private static string Body(WebResponse Response)
		{
			return new StreamReader(Response.GetResponseStream()).ReadToEnd();
		}

		/// <summary>
		/// A server that records each request and answers it with Reply.
		/// </summary>
		private static TestServer Recorder(StringBuilder Received, string Reply, bool Tls = false)
		{
			return new TestServer(stream =>
			{
				// Two connections can append at once, for example during a redirect cycle, so the
				// lock keeps each request's text whole.
				lock(Received)
				{
					Received.Append(TestServer.ReadRequest(stream));
				}
				TestServer.Send(stream, Reply);
			}, Tls);
		}

		[Fact]
		public void GetSendsTheHeadersAndReadsStatusHeadersAndBody()
		{
			StringBuilder received = new StringBuilder();
			using TestServer server = Recorder(received, Hello);
			HttpRequest request = Create("http2://127.0.0.1:" + server.Port + "/page?q=1");
			request.Accept = "text/html";
			request.Referer = "http2://127.0.0.1/from";
			request.UserAgent = "Tests/1.0";
			request.Cookie = "id=7";
			request.CacheControl = "no-cache";
			HttpResponse response = (HttpResponse)request.GetResponse();
			string sent = received.ToString();
			// Without a proxy, the request line carries only the path and query, not the scheme
			// and host.
			Assert.StartsWith("GET /page?q=1 HTTP/1.1\r\n", sent);
			foreach(string header in new[] { "Accept: text/html", "Referer: http2://127.0.0.1/from", "User-Agent: Tests/1.0", "Cookie: id=7", "Connection: Close", "Cache-Control: no-cache", "Host: 127.0.0.1" })
			{
				// Each header is matched with CRLF on both sides so that it cannot match inside
				// another header's line.
				Assert.Contains("\r\n" + header + "\r\n", sent);
			}
			// The status line's HTTP/1.1 is expected to read as 11.
			Assert.Equal((HttpStatusCode.OK, "OK", 11, "text/plain"), (response.StatusCode, response.StatusString, response.HTTPVersion, response.ContentType));
			Assert.Equal("hello", Body(response));
		}

		[Fact]
		public void PostSendsTheBodyAndReadsAChunkedAnswer()
		{
			StringBuilder received = new StringBuilder();
			using TestServer server = Recorder(received, "HTTP/1.1 201 Created\r\nTransfer-Encoding: chunked\r\n\r\n5\r\nfirst\r\nA\r\n and secon\r\n1\r\nd\r\n0\r\n\r\n");
			HttpRequest request = Create("http2://127.0.0.1:" + server.Port + "/form");
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			// The 7 bytes of "a=1&b=2" are written before GetResponse, and the request is expected
			// to announce them as Content-Length: 7.
			request.GetRequestStream().Write(Encoding.ASCII.GetBytes("a=1&b=2"));
			HttpResponse response = (HttpResponse)request.GetResponse();
			string sent = received.ToString();
			Assert.StartsWith("POST /form HTTP/1.1\r\n", sent);
			Assert.Contains("\r\nContent-Length: 7\r\n", sent);
			Assert.EndsWith("\r\n\r\na=1&b=2", sent);
			Assert.Equal(HttpStatusCode.Created, response.StatusCode);
			Assert.Equal("first and second", Body(response));
		}

		/// <summary>
		/// The three Location forms are an absolute URL, an absolute path, and a bare name resolved
		/// against /shop/cart.html's directory, which gives /shop/next.html.
		/// </summary>
		[Theory]
		[InlineData("http2://127.0.0.1:{0}/other/done.html", "/other/done.html")]
		[InlineData("/next?x=1", "/next?x=1")]
		[InlineData("next.html", "/shop/next.html")]
		public void FoundRedirectIsFollowed(string Location, string Path)
		{
			StringBuilder received = new StringBuilder();
			int port = 0;
			using TestServer server = new TestServer(stream =>
			{
				string sent = TestServer.ReadRequest(stream);
				received.Append(sent);
				// Only the first request, for /shop/cart.html, gets the 302; the followed request
				// gets Hello.
				TestServer.Send(stream, sent.StartsWith("GET /shop/cart.html") ? "HTTP/1.1 302 Found\r\nLocation: " + string.Format(Location, port) + "\r\n\r\n" : Hello);
			});
			// The handler reads port through the closure, so setting it here, before the first
			// request, is in time.
			port = server.Port;
			HttpRequest request = Create("http2://127.0.0.1:" + port + "/shop/cart.html");
			WebResponse response = request.GetResponse();
			Assert.Contains("GET " + Path + " HTTP/1.1\r\n", received.ToString());
			// After following the redirect, RequestUri is expected to name the final URL.
			Assert.Equal("http2://127.0.0.1:" + port + Path, request.RequestUri.ToString());
			Assert.Equal("hello", Body(response));
		}

		[Fact]
		public void RedirectCycleEndsWithWebException()
		{
			using TestServer server = Recorder(new StringBuilder(), "HTTP/1.1 302 Found\r\nLocation: /loop\r\n\r\n");
			// Every reply redirects to /loop itself, so following never ends on its own; a
			// WebException is expected instead.
			HttpRequest request = Create("http2://127.0.0.1:" + server.Port + "/loop");
			Assert.Throws<WebException>(() => request.GetResponse());
		}

		[Fact]
		public void UnlistedStatusCodeKeepsTheResponse()
		{
			using TestServer server = Recorder(new StringBuilder(), "HTTP/1.1 422 Unprocessable Entity\r\nContent-Length: 3\r\n\r\nbad");
			HttpResponse response = (HttpResponse)Create("http2://127.0.0.1:" + server.Port + "/").GetResponse();
			// The number and the reason phrase are expected to come through as sent, both as
			// Status and as StatusCode.
			Assert.Equal((422, (HttpStatusCode)422, "Unprocessable Entity"), (response.Status, response.StatusCode, response.StatusString));
			Assert.Equal("bad", Body(response));
		}

		[Fact]
		public void PreAuthenticateSendsBasicCredentialsToTheOriginalHostOnly()
		{
			StringBuilder other = new StringBuilder();
			using TestServer second = Recorder(other, Hello);
			StringBuilder original = new StringBuilder();
			using TestServer first = Recorder(original, "HTTP/1.1 302 Found\r\nLocation: http2://localhost:" + second.Port + "/\r\n\r\n");
			HttpRequest request = Create("http2://127.0.0.1:" + first.Port + "/");
			request.PreAuthenticate = true;
			request.Credentials = new NetworkCredential("user", "secret");
			Assert.Equal("hello", Body(request.GetResponse()));
			// Basic credentials are the base64 of "user:secret".
			Assert.Contains("\r\nAuthorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret")) + "\r\n", original.ToString());
			Assert.StartsWith("GET / HTTP/1.1\r\n", other.ToString());
			Assert.DoesNotContain("Authorization", other.ToString());
		}

		[Fact]
		public void Https2GoesThroughTheSSLStreamToTheURIsPort()
		{
			StringBuilder received = new StringBuilder();
			using TestServer server = Recorder(received, Hello, true);
			// An https2 URL with an explicit port is expected to reach that port over TLS, which
			// the server's Tls flag turns on.
			HttpRequest request = Create("https2://127.0.0.1:" + server.Port + "/secure");
			Assert.Equal("hello", Body(request.GetResponse()));
			Assert.StartsWith("GET /secure HTTP/1.1\r\n", received.ToString());
		}

		[Fact]
		public void Https2ThroughAProxyTunnelsWithProxyAuthorization()
		{
			StringBuilder received = new StringBuilder();
			using TestServer server = Recorder(received, Hello, true);
			string connect = null;
			using TestServer proxy = new TestServer(stream =>
			{
				// The proxy records the CONNECT, answers 200 and then relays bytes between client
				// and server, so the TLS handshake passes through it unchanged.
				connect = TestServer.ReadRequest(stream);
				TestServer.Send(stream, "HTTP/1.0 200 Connection established\r\n\r\n");
				using TcpClient target = new TcpClient("127.0.0.1", server.Port);
				// CopyToAsync carries client-to-server bytes in the background while CopyTo blocks
				// on server-to-client, so both directions flow at once.
				stream.CopyToAsync(target.GetStream());
				target.GetStream().CopyTo(stream);
			});
			// The URL names the real server; the connection itself goes to the proxy set below.
			HttpRequest request = Create("https2://127.0.0.1:" + server.Port + "/tunnel");
			request.Proxy = new WebProxy("127.0.0.1", proxy.Port) { Credentials = new NetworkCredential("proxyuser", "pw") };
			request.PreAuthenticate = true;
			Assert.Equal("hello", Body(request.GetResponse()));
			// The tunnel request names host:port and uses HTTP/1.0.
			Assert.StartsWith("CONNECT 127.0.0.1:" + server.Port + " HTTP/1.0\r\n", connect);
			Assert.Contains("\r\nProxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("proxyuser:pw")) + "\r\n", connect);
			Assert.StartsWith("GET /tunnel HTTP/1.1\r\n", received.ToString());
		}

		[Fact]
		public void ProxyRefusingTheTunnelThrowsWebException()
		{
			StringBuilder received = new StringBuilder();
			using TestServer proxy = Recorder(received, "HTTP/1.0 407 Proxy Authentication Required\r\n\r\n");
			// Port 1 is never reached, because the proxy refuses the tunnel with 407, which is
			// expected to surface as ConnectFailure.
			HttpRequest request = Create("https2://127.0.0.1:1/");
			request.Proxy = new WebProxy("127.0.0.1", proxy.Port);
			WebException e = Assert.Throws<WebException>(() => request.GetResponse());
			Assert.Equal(WebExceptionStatus.ConnectFailure, e.Status);
		}

		[Fact]
		public void Http2ThroughAProxySendsTheAbsoluteURIWithItsPort()
		{
			StringBuilder received = new StringBuilder();
			using TestServer proxy = Recorder(received, Hello);
			HttpRequest request = Create("http2://127.0.0.1:8123/via?p=1");
			request.Proxy = new WebProxy("127.0.0.1", proxy.Port);
			Assert.Equal("hello", Body(request.GetResponse()));
			// Through a proxy, the request line carries the absolute URI with http in place of
			// http2 and keeps port 8123; the proxy answers itself, so nothing connects to that
			// port.
			Assert.StartsWith("GET http://127.0.0.1:8123/via?p=1 HTTP/1.1\r\n", received.ToString());
		}

		[Fact]
		public void AsynchronousCallsHandOnTheStreamAndTheResponse()
		{
			StringBuilder received = new StringBuilder();
			using TestServer server = Recorder(received, Hello);
			HttpRequest request = Create("http2://127.0.0.1:" + server.Port + "/async");
			request.Method = "POST";
			// The body is written inside the request-stream callback, and the server is expected
			// to see it after the headers.
			request.BeginGetRequestStream(result => request.EndGetRequestStream(result).Write(Encoding.ASCII.GetBytes("body")), null);
			string body = null;
			// The AsyncState "!" is appended to the body, which checks that the state passes
			// through to the callback.
			IAsyncResult pending = request.BeginGetResponse(result => body = Body(request.EndGetResponse(result)) + result.AsyncState, "!");
			Assert.True(pending.AsyncWaitHandle.WaitOne(10000));
			// The wait handle can be set before the callback has assigned body, so the test also
			// spins until body is set.
			SpinWait.SpinUntil(() => body != null, 10000);
			Assert.Equal("hello!", body);
			Assert.EndsWith("\r\n\r\nbody", received.ToString());
		}

		[Fact]
		public void EndGetResponseWaitsForTheRequestBeganWithoutACallback()
		{
			StringBuilder received = new StringBuilder();
			ManualResetEvent arrived = new ManualResetEvent(false);
			using TestServer server = new TestServer(stream =>
			{
				received.Append(TestServer.ReadRequest(stream));
				arrived.Set();
				// The delay keeps the response pending, so EndGetResponse has to wait for it.
				Thread.Sleep(200);
				TestServer.Send(stream, Hello);
			});
			HttpRequest request = Create("http2://127.0.0.1:" + server.Port + "/once");
			IAsyncResult pending = request.BeginGetResponse(null, null);
			Assert.True(arrived.WaitOne(10000));
			Assert.Equal("hello", Body(request.EndGetResponse(pending)));
			Assert.True(pending.AsyncWaitHandle.WaitOne(10000));
			// Splitting on "GET /once" leaves a single piece only if exactly one request arrived,
			// so EndGetResponse must not send a second one.
			Assert.Single(received.ToString().Split("GET /once", StringSplitOptions.RemoveEmptyEntries));
		}
	}
}
