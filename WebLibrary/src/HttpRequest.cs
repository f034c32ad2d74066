using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WebLibrary
{
	/// <summary>
	/// Implements a custom HTTP request.
	/// </summary>
	public class HttpRequest : WebRequest
	{
		private ICredentials credentials;
		private Exception getresponseexception;
		private WebHeaderCollection headers = new WebHeaderCollection();
		private bool ifpreauthenticate = false;
		private bool ifusinghttpproxy = false;
		private string method = "GET";
		private IWebProxy proxy;
		private MemoryStream requeststream = new MemoryStream();
		private HttpResponse response;
		private int timeout;
		private Uri uri;
		private Uri originaluri;
		private bool allowautoredirect = true;

		/// <summary>
		/// Initializes a new instance of the request.
		/// </summary>
		internal HttpRequest(Uri URI)
		{
			uri = URI;
			originaluri = URI;
			this.ContentLength = -1;
		}

		/// <summary>
		/// Determines whether the target is the originally requested host without a downgrade to a plain connection.
		/// </summary>
		private bool IsOriginalHost(Uri target)
		{
			// A target counts as secure when it uses port 443 or the https2 scheme, matching the
			// test CreateConnection uses to choose a secure stream.
			bool secure = target.Port == 443 || target.Scheme.ToLower() == "https2";
			bool originalsecure = originaluri.Port == 443 || originaluri.Scheme.ToLower() == "https2";

			// Host names compare case-insensitively; a secure original only matches a secure
			// target, so credentials are not sent after a redirect to a plain connection.
			return string.Compare(target.Host, originaluri.Host, true) == 0 && (secure || !originalsecure);
		}

		/// <summary>
		/// Cancels an asynchronous request.
		/// </summary>
		/// <returns>None.</returns>
		public override void Abort()
		{
			return;
		}

		/// <summary>
		/// Starts an asynchronous request to a resource asynchronously.
		/// </summary>
		/// <param name="Callback">The AsyncCallback delegate.</param>
		/// <param name="State">The state object for this request.</param>
		/// <returns>An IAsyncResult that references the asynchronous request.</returns>
		public override IAsyncResult BeginGetRequestStream(AsyncCallback Callback, object State)
		{
			// The request stream is an in-memory buffer, so the result is signalled complete and
			// the callback runs on the calling thread before this method returns.
			WebAsyncResult result = new WebAsyncResult(Callback, State, true);

			result.WaitHandle.Set();
			Callback?.Invoke(result);
			return result;
		}

		/// <summary>
		/// Starts asynchronously a request for a resource.
		/// </summary>
		/// <param name="Callback">The AsyncCallback delegate.</param>
		/// <param name="State">The state object for this request.</param>
		/// <returns>A reference to the pending request for a response.</returns>
		public override IAsyncResult BeginGetResponse(AsyncCallback Callback, object State)
		{
			WebAsyncResult result = new WebAsyncResult(Callback, State, false);

			// The work runs on a pool thread; any failure is stored and rethrown by the next
			// GetResponse call, which EndGetResponse makes.
			ThreadPool.QueueUserWorkItem(new WaitCallback(GetResponseThread), result);
			return result;
		}

		/// <summary>
		/// Creates appropriate socket connection.
		/// </summary>
		/// <returns>Connection stream.</returns>
		private Stream CreateConnection()
		{
			// Closing the buffered request stream here as well as in GetResponse keeps redirect
			// hops from accepting more body data.
			Stream stream = GetRequestStream();

			if(stream != null)
			{
				stream.Close();
			}
			this.ifusinghttpproxy = false;
			// Port 443 or the https2 scheme selects a secure connection regardless of any other
			// scheme.
			if(uri.Port == 443 || uri.Scheme.ToLower() == "https2")
			{
				// A direct secure connection goes to the port the URI names, or 443 where it
				// names none.
				if(proxy == null || proxy.IsBypassed(new Uri("https://" + this.uri.Host + (this.uri.Port > 0 ? ":" + this.uri.Port.ToString() : "") + this.uri.PathAndQuery)))
				{
					return new SSLClient.SSLStream(this.uri.Host, this.uri.Port > 0 ? this.uri.Port : 443, this.Timeout);
				}
				else
				{
					Uri proxyuri = proxy.GetProxy(new Uri("https://" + this.uri.Host + (this.uri.Port > 0 ? ":" + this.uri.Port.ToString() : "") + this.uri.PathAndQuery));
					IPAddress ipaddress;

					// Only the first resolved proxy address is tried; an empty address list raises
					// ProxyNameResolutionFailure.
					if(proxyuri.HostNameType == UriHostNameType.Dns)
					{
						IPHostEntry hostentry = Dns.GetHostEntry(proxyuri.Host);

						if(hostentry.AddressList.Length <= 0)
						{
							throw new WebException("Proxy host name is neither valid IP address nor domain name", null, WebExceptionStatus.ProxyNameResolutionFailure, null);
						}
						ipaddress = hostentry.AddressList[0];
					}
					else
					{
						ipaddress = IPAddress.Parse(proxyuri.Host);
					}
					// The socket is made once the proxy's address is known, and closed when it
					// cannot connect.
					Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
					// Timeout is in milliseconds; the default of zero means no send or receive
					// timeout on the tunnel socket.
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, this.Timeout);
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, this.Timeout);
					try
					{
						socket.Connect(new IPEndPoint(ipaddress, proxyuri.Port));
					}
					catch
					{
						socket.Close();
						throw;
					}
					// send CONNECT command to establish tunnel
					StringBuilder sb = new StringBuilder("CONNECT ");

					sb.Append(this.uri.Host);
					sb.Append(":");
					sb.Append(this.uri.Port > 0 ? this.uri.Port.ToString() : "443");
					sb.Append(" HTTP/1.0\r\n");
					sb.Append("Host:");
					sb.Append(this.uri.Host);
					sb.Append(":");
					sb.Append(this.uri.Port > 0 ? this.uri.Port.ToString() : "443");
					sb.Append("\r\n");
					// Proxy credentials go out only when PreAuthenticate is set, and they are
					// looked up by the target URI, not the proxy URI.
					if(this.PreAuthenticate && proxy.Credentials != null && proxy.Credentials.GetCredential(this.uri, "Basic") != null)
					{
						NetworkCredential networkCredential = proxy.Credentials.GetCredential(this.uri, "Basic");
						string sourceString = networkCredential.UserName + ":" + networkCredential.Password;

						sb.Append("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(sourceString)));
						sb.Append("\r\n");
					}
					sb.Append("\r\n");
					socket.Send(Encoding.Default.GetBytes(sb.ToString()));
					// get response
					byte[] responsebytes = new byte[10000];
					int responseoffset = 0;
					bool ifcomplete = false;
					string responsestring = "";

					// Reading stops at the first blank line, either CRLF or bare LF, or when the
					// proxy closes the connection.
					while(ifcomplete == false)
					{
						int chunksize = socket.Receive(responsebytes, responseoffset, responsebytes.Length - responseoffset, SocketFlags.None);

						responseoffset += chunksize;
						if(chunksize > 0)
						{
							responsestring = Encoding.Default.GetString(responsebytes, 0, responseoffset);
							if(responsestring.IndexOf("\r\n\r\n") > 0 || responsestring.IndexOf("\n\n") > 0)
							{
								ifcomplete = true;
							}
						}
						else
						{
							break;
						}
					}
					// verify establishment of tunnel
					bool ifresponsevalid = false;

					// Only a 200 status after the HTTP version counts as success, e.g. "HTTP/1.0
					// 200 Connection established".
					if(responsestring.ToLower().IndexOf("http/") != -1)
					{
						int current = responsestring.IndexOf(' ', responsestring.ToLower().IndexOf("http/"));

						ifresponsevalid = current != -1 && responsestring.Substring(current).TrimStart(null).StartsWith("200");
					}
					if(ifresponsevalid == false)
					{
						socket.Close();
						throw new WebException("Proxy server failed to establish direct connection to host, received following response from proxy:\n" + responsestring, null, WebExceptionStatus.ConnectFailure, null);
					}
					// create SSL stream for communication across proxy
					return new SSLClient.SSLStream(socket, this.Timeout);
				}
			}
			else
			{
				// Plain requests default to port 80; with a proxy the stream goes to the proxy and
				// WriteHeaders sends an absolute URI.
				if(proxy == null || proxy.IsBypassed(new Uri("http://" + this.uri.Host + (this.uri.Port > 0 ? ":" + this.uri.Port.ToString() : "") + this.uri.PathAndQuery)))
				{
					// create communication stream directly with host
					TcpClient tcpclient = new TcpClient(this.uri.Host, this.uri.Port > 0 ? this.uri.Port : 80);

					return tcpclient.GetStream();
				}
				else
				{
					ifusinghttpproxy = true;
					// create communication stream with proxy
					Uri proxyuri = proxy.GetProxy(new Uri("http://" + this.uri.Host + (this.uri.Port > 0 ? ":" + this.uri.Port.ToString() : "") + this.uri.PathAndQuery));
					TcpClient tcpclient = new TcpClient(proxyuri.Host, proxyuri.Port);

					return tcpclient.GetStream();
				}
			}
		}

		/// <summary>
		/// Returns the Stream from the request.
		/// </summary>
		/// <param name="AsyncResult">An IAsyncResult that references a pending request for a stream.</param>
		/// <returns>The Stream used to send data.</returns>
		public override Stream EndGetRequestStream(IAsyncResult AsyncResult)
		{
			return GetRequestStream();
		}

		/// <summary>
		/// Returns a response from an Internet resource.
		/// </summary>
		/// <param name="AsyncResult">The pending request for a response.</param>
		/// <returns>A WebResponse containing the response from the Internet resource.</returns>
		public override WebResponse EndGetResponse(IAsyncResult AsyncResult)
		{
			// Waits for the request that BeginGetResponse started, so it is not sent twice.
			AsyncResult.AsyncWaitHandle.WaitOne();
			return GetResponse();
		}

		/// <summary>
		/// Returns a Stream for writing data to the HTTP request.
		/// </summary>
		/// <returns>A Stream for writing data for the HTTP request.</returns>
		public override Stream GetRequestStream()
		{
			return requeststream;
		}

		/// <summary>
		/// Returns the HTTP response to the request.
		/// </summary>
		/// <returns>The HTTP response to the request.</returns>
		public override WebResponse GetResponse()
		{
			// An exception captured by the asynchronous path is rethrown on each call.
			if(getresponseexception != null)
			{
				throw getresponseexception;
			}
			// The response is cached, so repeated calls never send the request again.
			if(response == null)
			{
				// close request stream
				Stream stream = GetRequestStream();

				if(stream != null)
				{
					stream.Close();
				}
				// create connection
				Stream sslstream = CreateConnection();

				try
				{
					// The body is written from the buffered request stream by WriteHeaders, so it must
					// be fully written before this call.
					WriteHeaders(sslstream);
					sslstream.Flush();
					response = new HttpResponse(uri, sslstream, this.timeout);
				}
				finally
				{
					sslstream.Close();
				}
				int redirects = 0;
				// handle redirect
				while(response.StatusCode == HttpStatusCode.Found && this.AllowAutoRedirect && response.Location != null)
				{
					// A redirect cycle ends after 50 hops, the limit HttpWebRequest allows by default.
					if(++redirects > 50)
					{
						throw new WebException("Too many automatic redirections were attempted", null, WebExceptionStatus.ProtocolError, response);
					}
					this.method = "GET";
					// an absolute, root-relative or relative Location is resolved against the current URI
					uri = new Uri(uri, response.Location);
					// close previous response
					Stream responsestream = response.GetResponseStream();

					if(responsestream != null)
					{
						responsestream.Close();
					}
					// create new connection
					sslstream = CreateConnection();
					try
					{
						WriteHeaders(sslstream);
						sslstream.Flush();
						response = new HttpResponse(uri, sslstream, this.timeout);
					}
					finally
					{
						sslstream.Close();
					}
				}
			}
			return response;
		}

		private void GetResponseThread(object asyncresult)
		{
			WebAsyncResult result = asyncresult as WebAsyncResult;

			if(result != null)
			{
				try
				{
					GetResponse();
				}
				catch(Exception e)
				{
					getresponseexception = e;
				}
				result.WaitHandle.Set();
				result.Callback?.Invoke(result);
			}
		}

		/// <summary>
		/// Registers custom prefixes.
		/// </summary>
		public static void RegisterPrefixes()
		{
			RegisterPrefix("http2", new HttpRequestFactory());
			RegisterPrefix("https2", new HttpRequestFactory());
		}

		/// <summary>
		/// Writes headers to the stream.
		/// </summary>
		private void WriteHeaders(Stream stream)
		{
			StringBuilder sb = new StringBuilder();
			byte[] content = this.requeststream.ToArray();

			// add headers
			this.ContentLength = content.Length;
			sb.Append(method);
			sb.Append(" ");
			if(ifusinghttpproxy == true)
			{
				// if using http proxy, send absolute URI
				sb.Append("http://");
				sb.Append(this.uri.Host);
				sb.Append(this.uri.Port > 0 ? ":" + this.uri.Port.ToString() : "");
			}
			sb.Append(this.uri.PathAndQuery);
			sb.Append(" HTTP/1.1\r\n");
			if(this.Accept != null && this.Accept.Length > 0)
			{
				sb.Append("Accept: ");
				sb.Append(this.Accept);
				sb.Append("\r\n");
			}
			if(this.Referer != null && this.Referer.Length > 0)
			{
				sb.Append("Referer: ");
				sb.Append(this.Referer);
				sb.Append("\r\n");
			}
			if(this.AcceptLanguage != null && this.AcceptLanguage.Length > 0)
			{
				sb.Append("Accept-Language: ");
				sb.Append(this.AcceptLanguage);
				sb.Append("\r\n");
			}
			if(this.ContentType != null && this.ContentType.Length > 0)
			{
				sb.Append("Content-Type: ");
				sb.Append(this.ContentType);
				sb.Append("\r\n");
			}
			if(this.AcceptEncoding != null && this.AcceptEncoding.Length > 0)
			{
				sb.Append("Accept-Encoding: ");
				sb.Append(this.AcceptEncoding);
				sb.Append("\r\n");
			}
			if(this.UserAgent != null && this.UserAgent.Length > 0)
			{
				sb.Append("User-Agent: ");
				sb.Append(this.UserAgent);
				sb.Append("\r\n");
			}
			sb.Append("Host: ");
			sb.Append(this.uri.Host);
			sb.Append("\r\n");
			if(this.ContentLength > 0)
			{
				sb.Append("Content-Length: ");
				sb.Append(this.ContentLength.ToString());
				sb.Append("\r\n");
			}
			if(this.Connection != null && this.Connection.Length > 0)
			{
				sb.Append("Connection: ");
				sb.Append(this.Connection);
				sb.Append("\r\n");
			}
			if(this.CacheControl != null && this.CacheControl.Length > 0)
			{
				sb.Append("Cache-Control: ");
				sb.Append(this.CacheControl);
				sb.Append("\r\n");
			}
			if(PreAuthenticate == true)
			{
				// include user name and password
				if(Credentials != null && (Credentials is CredentialCache || IsOriginalHost(uri)) && Credentials.GetCredential(uri, "Basic") != null)
				{
					NetworkCredential networkCredential = Credentials.GetCredential(uri, "Basic");
					string sourceString = networkCredential.UserName + ":" + networkCredential.Password;

					sb.Append("Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(sourceString)));
					sb.Append("\r\n");
				}
				if(ifusinghttpproxy && Proxy != null && Proxy.Credentials != null && Proxy.Credentials.GetCredential(uri, "Basic") != null)
				{
					NetworkCredential networkCredential = Proxy.Credentials.GetCredential(uri, "Basic");
					string sourceString = networkCredential.UserName + ":" + networkCredential.Password;

					sb.Append("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(sourceString)));
					sb.Append("\r\n");
				}
			}
			// Headers already written above are skipped so they appear once; Cookie and any other
			// custom entries are copied as they are.
			foreach(string key in headers)
			{
				if(string.Compare(key, "Accept", true) == 0 ||
					string.Compare(key, "Referer", true) == 0 ||
					string.Compare(key, "Accept-Language", true) == 0 ||
					string.Compare(key, "Content-Type", true) == 0 ||
					string.Compare(key, "Accept-Encoding", true) == 0 ||
					string.Compare(key, "User-Agent", true) == 0 ||
					string.Compare(key, "Content-Length", true) == 0 ||
					string.Compare(key, "Connection", true) == 0 ||
					string.Compare(key, "Cache-Control", true) == 0)
				{
					continue;
				}
				sb.Append(key);
				sb.Append(": ");
				sb.Append(headers[key]);
				sb.Append("\r\n");
			}
			sb.Append("\r\n");
			// write headers to request string
			byte[] bytes = Encoding.Default.GetBytes(sb.ToString());

			stream.Write(bytes, 0, bytes.Length);
			// write body
			if(content.Length > 0)
			{
				stream.Write(content, 0, content.Length);
			}
			System.Diagnostics.Trace.Write("\n");
			// Basic credentials are masked in the trace output, e.g. "Authorization: Basic *****".
			System.Diagnostics.Trace.Write(System.Text.RegularExpressions.Regex.Replace(sb.ToString(), "(?im)^((Proxy-)?Authorization: Basic )[^\r\n]*", "$1*****"));
			if(content.Length > 0)
			{
				System.Diagnostics.Trace.Write(Encoding.Default.GetString(content));
			}
		}

		/// <summary>
		/// Gets or sets the value of the Accept HTTP header.
		/// </summary>
		public string Accept
		{
			get
			{
				return headers["Accept"];
			}
			set
			{
				if(value != null)
				{
					headers["Accept"] = value;
				}
				else
				{
					headers.Remove("Accept");
				}
			}
		}

		/// <summary>
		/// Gets or sets the value of the Accept-Encoding HTTP header.
		/// </summary>
		public string AcceptEncoding
		{
			get
			{
				return headers["Accept-Encoding"];
			}
			set
			{
				if(value != null)
				{
					headers["Accept-Encoding"] = value;
				}
				else
				{
					headers.Remove("Accept-Encoding");
				}
			}
		}

		/// <summary>
		/// Gets or sets the value of the Accept-Language HTTP header.
		/// </summary>
		public string AcceptLanguage
		{
			get
			{
				return headers["Accept-Language"];
			}
			set
			{
				if(value != null)
				{
					headers["Accept-Language"] = value;
				}
				else
				{
					headers.Remove("Accept-Language");
				}
			}
		}

		public bool AllowAutoRedirect
		{
			get
			{
				return allowautoredirect;
			}
			set
			{
				allowautoredirect = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the CacheControl HTTP header.
		/// </summary>
		public string CacheControl
		{
			get
			{
				return headers["Cache-Control"];
			}
			set
			{
				if(value != null)
				{
					headers["Cache-Control"] = value;
				}
				else
				{
					headers.Remove("Cache-Control");
				}
			}
		}

		/// <summary>
		/// Gets or sets the value of the Connection HTTP header.
		/// </summary>
		public string Connection
		{
			get
			{
				return headers["Connection"];
			}
			set
			{
				if(value != null)
				{
					headers["Connection"] = value;
				}
				else
				{
					headers.Remove("Connection");
				}
			}
		}

		/// <summary>
		/// Gets or sets the Content-length HTTP header.
		/// </summary>
		public override long ContentLength
		{
			get
			{
				if(headers["Content-Length"] != null)
				{
					// The header value is parsed as int, so a stored length over int.MaxValue
					// throws here.
					return int.Parse(headers["Content-Length"]);
				}
				return -1;
			}
			set
			{
				// Setting -1 removes the header; any other value, including zero, is stored as
				// text.
				if(value != -1)
				{
					headers["Content-Length"] = value.ToString();
				}
				else
				{
					headers.Remove("Content-Length");
				}
			}
		}

		/// <summary>
		/// Gets or sets the content type of a request.
		/// </summary>
		public override string ContentType
		{
			get
			{
				return headers["Content-Type"];
			}
			set
			{
				if(value != null)
				{
					headers["Content-Type"] = value;
				}
				else
				{
					headers.Remove("Content-Type");
				}
			}
		}

		/// <summary>
		/// Gets or sets the value of the Cookie HTTP header.
		/// </summary>
		public string Cookie
		{
			get
			{
				return headers["Cookie"];
			}
			set
			{
				if(value != null)
				{
					headers["Cookie"] = value;
				}
				else
				{
					headers.Remove("Cookie");
				}
			}
		}

		/// <summary>
		/// Gets or sets the network credentials used for authenticating the request with the Internet resource.
		/// </summary>
		public override ICredentials Credentials
		{
			get
			{
				return credentials;
			}
			set
			{
				credentials = value;
			}
		}

		/// <summary>
		/// Gets or sets the collection of header name/value pairs associated with the request.
		/// </summary>
		public override WebHeaderCollection Headers
		{
			get
			{
				return headers;
			}
			set
			{
				// Replacing the collection also replaces every header-backed property, because
				// they all read from it.
				headers = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the Keep-alive HTTP header.
		/// </summary>
		public bool KeepAlive
		{
			get
			{
				// Only a Connection value of Keep-Alive, in any case, counts as true; setting
				// false stores "Close" rather than removing the header.
				return headers["Connection"] != null && string.Compare(headers["Connection"], "Keep-Alive", true) == 0;
			}
			set
			{
				if(value == true)
				{
					headers["Connection"] = "Keep-Alive";
				}
				else
				{
					headers["Connection"] = "Close";
				}
			}
		}

		/// <summary>
		/// Gets or sets the method for the request.
		/// </summary>
		public override string Method
		{
			get
			{
				return method;
			}
			set
			{
				method = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to pre-authenticate the request.
		/// </summary>
		public override bool PreAuthenticate
		{
			get
			{
				return ifpreauthenticate;
			}
			set
			{
				ifpreauthenticate = value;
			}
		}

		/// <summary>
		/// Gets or sets the proxy information for the request.
		/// </summary>
		public override IWebProxy Proxy
		{
			get
			{
				return proxy;
			}
			set
			{
				proxy = value;
			}
		}

		/// <summary>
		/// Gets or sets the Referer HTTP header.
		/// </summary>
		public string Referer
		{
			get
			{
				return headers["Referer"];
			}
			set
			{
				if(value != null)
				{
					headers["Referer"] = value;
				}
				else
				{
					headers.Remove("Referer");
				}
			}
		}

		/// <summary>
		/// Gets the URI of the Internet resource associated with the request.
		/// </summary>
		public override Uri RequestUri
		{
			get
			{
				return uri;
			}
		}

		/// <summary>
		/// Gets or sets the time-out value for a request.
		/// </summary>
		public override int Timeout
		{
			get
			{
				return timeout;
			}
			set
			{
				timeout = value;
			}
		}

		/// <summary>
		/// Gets or sets the User-agent HTTP header.
		/// </summary>
		public string UserAgent
		{
			get
			{
				return headers["User-Agent"];
			}
			set
			{
				if(value != null)
				{
					headers["User-Agent"] = value;
				}
				else
				{
					headers.Remove("User-Agent");
				}
			}
		}
	}
}
