/*
 * Reads a whole HTTP response from a stream into one in-memory buffer, then parses it and exposes
 * the body as a MemoryStream over that buffer. Each constructor stores the URI and stream and then
 * calls CommonInitialization. That method reads until the stream ends, finds the blank line after
 * the headers, and parses the status line and headers into fields. It then trims the body to
 * Content-Length, decodes a chunked body in place, and wraps the resulting range. The properties
 * mostly read named entries from the parsed header collection.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;

using SSLClient;

namespace WebLibrary {
	public class HttpResponse : WebResponse {
		/// <summary>
		/// Holds the raw response, headers included, and grows while reading; responsestream later
		/// covers only the body slice of it.
		/// </summary>
		private byte[] buffer;
		private WebHeaderCollection headers;
		private int httpstatus;
		private HttpStatusCode httpstatuscode;
		private string httpstatusstring;
		private int httpversion;
		private MemoryStream responsestream;
		private Stream stream;
		private Uri uri;

		internal HttpResponse(Uri URI, Stream Stream) {
			this.headers = new WebHeaderCollection();
			this.uri = URI;
			this.stream = Stream;

			// The first buffer is 100000 bytes and doubles whenever it fills.
			this.CommonInitialization(100000, 0);
		}

		internal HttpResponse(Uri URI, Stream Stream, int Timeout) {
			this.headers = new WebHeaderCollection();
			this.uri = URI;
			this.stream = Stream;

			this.CommonInitialization(100000, Timeout);
		}

		internal HttpResponse(Uri URI, Stream Stream, int Timeout, int BufferSize) {
			this.headers = new WebHeaderCollection();
			this.uri = URI;
			this.stream = Stream;

			this.CommonInitialization(BufferSize, Timeout);
		}

		/// <summary>
		/// Blocks until Read returns 0, so a connection that stays open after the response never
		/// lets this finish.
		/// </summary>
		private void CommonInitialization(int BufferSize, int Timeout) {
			this.buffer = new byte[BufferSize];

			int DataRead = 0;
			int LastStep = 1;
			while (LastStep != 0) {
				// Without this growth the next Read would get a count of 0 and return 0, which
				// ends the loop early. Example: after 100000 bytes the buffer becomes 200000 and
				// reading resumes at offset 100000.
				if (DataRead >= this.buffer.Length) {
					
					byte [] newbuffer = new byte[2 * this.buffer.Length];
					this.buffer.CopyTo(newbuffer, 0);
					this.buffer = newbuffer;
				}

				LastStep = this.stream.Read(this.buffer, DataRead, this.buffer.Length - DataRead);

				DataRead += LastStep;
			}

			// Accepts either LF LF or CR LF CR LF, and HeaderEnd is the index just past it.
			// Example: "HTTP/1.1 200 OK\r\n\r\n" matches CR LF CR LF at 15, so HeaderEnd is 19.
			int HeaderEnd = -1; 
			for (int i = 0; i < DataRead-1; i++) {
				if ((this.buffer[i] == 10) && (this.buffer[i+1] == 10)) {
					HeaderEnd = i+2;
					break;
				}
				else if ((i<DataRead-3) && (this.buffer[i] == 13) && (this.buffer[i+1] == 10) && (this.buffer[i+2] == 13) && (this.buffer[i+3] == 10)) {
					HeaderEnd = i+4;
					break;
				}
			}

			// With no blank line, no status or header is parsed: Status stays 0 and the body is
			// empty.
			if (HeaderEnd < 0) {
				this.responsestream = new MemoryStream();
				return;
			}

			Trace.Write("\n");
			Trace.Write(Encoding.Default.GetString(this.buffer, 0, HeaderEnd));
			Trace.Write("\n");
			
			int headerstart = 0;
			bool first = true;
			// Each pass takes the bytes up to the next LF, keeping any CR, which the Trim calls
			// below remove. Because HeaderEnd always follows an LF, every pass finds one and
			// advances headerstart.
			while (headerstart < HeaderEnd) {

				string HeaderReadLine = String.Empty;
				int j=headerstart;
				while (j<HeaderEnd) {
					//Encountered line break 
					if (this.buffer[j] == 10) {

						//Double line break 
						 if ((j>headerstart) && (this.buffer[j-1] == 10)) {
							if(j-1-headerstart > 0) {
								HeaderReadLine = Encoding.Default.GetString(this.buffer, headerstart, j-1-headerstart);
							}
						}

						//Single line break 
						else {
							if(j-headerstart>0) {
								HeaderReadLine = Encoding.Default.GetString(this.buffer, headerstart, j-headerstart);
							}
						}

						headerstart=j+1;
						break;
					}

					j++;
				}

				//This is the status line 
				if (first) {
					first=false;

					// Example: "HTTP/1.1 404 Not Found\r" gives version 11, status 404 and status
					// string "Not Found". A non-digit in the version or status makes int.Parse
					// throw FormatException.
					string [] LineComponents = HeaderReadLine.Split(' ');
					if ((LineComponents.Length >= 3) && LineComponents[0].ToLower().StartsWith("http/") && (LineComponents[0].Length >= 8)) {

						this.httpversion = 10 * (int.Parse(LineComponents[0].Substring(5,1))) + int.Parse(LineComponents[0].Substring(7,1));

						this.httpstatus = int.Parse(LineComponents[1]);

						this.httpstatusstring = String.Empty;
						for (int k=2; k<LineComponents.GetLength(0); k++) {
							this.httpstatusstring += LineComponents[k]+" ";
						}
						this.httpstatusstring = this.httpstatusstring.Trim();

						// Known codes map to named values, and any other number is cast directly.
						switch (this.httpstatus) {
							case 100: this.httpstatuscode = HttpStatusCode.Continue; break;
							case 101: this.httpstatuscode = HttpStatusCode.SwitchingProtocols; break;
							case 200: this.httpstatuscode = HttpStatusCode.OK; break;
							case 201: this.httpstatuscode = HttpStatusCode.Created; break;
							case 202: this.httpstatuscode = HttpStatusCode.Accepted; break;
							case 203: this.httpstatuscode = HttpStatusCode.NonAuthoritativeInformation; break;
							case 204: this.httpstatuscode = HttpStatusCode.NoContent; break;
							case 205: this.httpstatuscode = HttpStatusCode.ResetContent; break;
							case 206: this.httpstatuscode = HttpStatusCode.PartialContent; break;
							case 300: this.httpstatuscode = HttpStatusCode.MultipleChoices; break;
							case 301: this.httpstatuscode = HttpStatusCode.MovedPermanently; break;
							case 302: this.httpstatuscode = HttpStatusCode.Found; break;
							case 303: this.httpstatuscode = HttpStatusCode.SeeOther; break;
							case 304: this.httpstatuscode = HttpStatusCode.NotModified; break;
							case 305: this.httpstatuscode = HttpStatusCode.UseProxy; break;
							case 306: this.httpstatuscode = HttpStatusCode.Unused; break;
							case 307: this.httpstatuscode = HttpStatusCode.TemporaryRedirect; break;
							case 400: this.httpstatuscode = HttpStatusCode.BadRequest; break;
							case 401: this.httpstatuscode = HttpStatusCode.Unauthorized; break;
							case 402: this.httpstatuscode = HttpStatusCode.PaymentRequired; break;
							case 403: this.httpstatuscode = HttpStatusCode.Forbidden; break;
							case 404: this.httpstatuscode = HttpStatusCode.NotFound; break;
							case 405: this.httpstatuscode = HttpStatusCode.MethodNotAllowed; break;
							case 406: this.httpstatuscode = HttpStatusCode.NotAcceptable; break;
							case 407: this.httpstatuscode = HttpStatusCode.ProxyAuthenticationRequired; break;
							case 408: this.httpstatuscode = HttpStatusCode.RequestTimeout; break;
							case 409: this.httpstatuscode = HttpStatusCode.Conflict; break;
							case 410: this.httpstatuscode = HttpStatusCode.Gone; break;
							case 411: this.httpstatuscode = HttpStatusCode.LengthRequired; break;
							case 412: this.httpstatuscode = HttpStatusCode.PreconditionFailed; break;
							case 413: this.httpstatuscode = HttpStatusCode.RequestEntityTooLarge; break;
							case 414: this.httpstatuscode = HttpStatusCode.RequestUriTooLong; break;
							case 415: this.httpstatuscode = HttpStatusCode.UnsupportedMediaType; break;
							case 416: this.httpstatuscode = HttpStatusCode.RequestedRangeNotSatisfiable; break;
							case 417: this.httpstatuscode = HttpStatusCode.ExpectationFailed; break;
							case 500: this.httpstatuscode = HttpStatusCode.InternalServerError; break;
							case 501: this.httpstatuscode = HttpStatusCode.NotImplemented; break;
							case 502: this.httpstatuscode = HttpStatusCode.BadGateway; break;
							case 503: this.httpstatuscode = HttpStatusCode.ServiceUnavailable; break;
							case 504: this.httpstatuscode = HttpStatusCode.GatewayTimeout; break;
							case 505: this.httpstatuscode = HttpStatusCode.HttpVersionNotSupported; break;
							default: this.httpstatuscode = (HttpStatusCode)this.httpstatus; break;
						}
					}
				}

				//Regular header
				else {
					// Only a colon that is neither first nor last counts, and the split is at the
					// first colon, so "Host: a:80" gives name "Host" and value "a:80".
					if ((HeaderReadLine.IndexOf(':') > 0) && (HeaderReadLine.IndexOf(':') < HeaderReadLine.Length-1)) {
						this.headers.Add(HeaderReadLine.Substring(0,HeaderReadLine.IndexOf(':')).Trim(), HeaderReadLine.Substring(HeaderReadLine.IndexOf(':')+1).Trim());
					}
				}
			}

			//Rebuild the response Stream. This will be necessary regardless of whether or not we go through this if statement 
			if ((this.ContentLength > 0) && (this.ContentLength <= DataRead - HeaderEnd)) {
				DataRead = HeaderEnd+(int)this.ContentLength;
			}

			//Handles Chunk Transfer Encoding
			if (String.Compare(this.TransferEncoding, "chunked", true) == 0) {

				// i is where the next chunk-size line starts. Each size line is removed by
				// shifting the rest of the buffer left, i skips the chunk data, and the CR LF
				// after the data is removed too, so the data ends up contiguous from HeaderEnd.
				int i=HeaderEnd;
				while (true) {
					// Steps over a CR LF left at i, which is still there when the check below
					// found 2 or fewer bytes after the chunk data.
					int j=i + ((i<DataRead-1) && (this.buffer[i]==13) && (this.buffer[i+1]==10) ? 2:0);

					while (j<DataRead-1) {
						if ((this.buffer[j]==13) && (this.buffer[j+1]==10)) {break;}
						j++;
					}

					// With no complete line left, decoding stops and the body ends at i.
					if (j >= DataRead-1) {break;}

					int chunklength;
					string chunkincomplete = System.Text.Encoding.Default.GetString(this.buffer, i, j+2-i);
					if (chunkincomplete.Trim().Length == 0) {
						DataRead = i;
						break;
					}

					try {
						// Reads the hex size before any ";" extension. Example: "1a;x=y" gives 26.
						chunklength = Convert.ToInt32(chunkincomplete.Split(';')[0].Trim(), 16);
					}
					catch (FormatException) {
						DataRead = i;
						break;
					}

					if (chunklength < 0) {
						DataRead = i;
						break;
					}

					// Removes the size line and its CR LF. Example: for "0\r\n\r\n" the "0\r\n"
					// goes, and the next pass finds no further line, so the body ends at i.
					Array.Copy(this.buffer, j+2, this.buffer, i, DataRead-(j+2));
					DataRead -= j+2-i;

					// A chunk longer than what was received keeps what arrived and stops there.
					if (chunklength > DataRead - i) {
						i = DataRead;
						break;
					}

					i += chunklength;

					if ((i<DataRead-2) && (this.buffer[i]==13) && (this.buffer[i+1]==10)) {
						Array.Copy(this.buffer, i+2, this.buffer, i, DataRead-(i+2));
						DataRead-=2;
					}
				}
				DataRead = i;
			}

			// When there is no header, ContentLength is -1, so the body runs to DataRead.
			// Content-Length 0 gives an empty stream.
			if ((this.ContentLength >= 0) && (this.ContentLength <= DataRead - HeaderEnd)) {
				this.responsestream = new MemoryStream(this.buffer, HeaderEnd, (int) this.ContentLength);
			}
			else {
				if (DataRead > HeaderEnd) {
					this.responsestream = new MemoryStream(this.buffer, HeaderEnd, DataRead-HeaderEnd);
				}
				else {
					this.responsestream = new MemoryStream();
				}
			}
		}

		public override Stream GetResponseStream() {
			return this.responsestream;
		}

		public string Connection {
			get {return this.headers["Connection"];}
		}

		public string ContentEncoding {
			get {return this.headers["Content-Encoding"];}
		}

		public override long ContentLength {
			get {
				// Re-parses the header on each call. A non-numeric value throws FormatException,
				// and a missing header gives -1.
				if (this.headers["Content-Length"] != null) {
					return int.Parse(this.headers["Content-Length"]);
				}
				else {
					return -1;
				}
			}
			set {
				throw new NotSupportedException("Setting WebLibrary.HttpResponse.ContentLength property is not supported");
			}
		}

		public override string ContentType {
			get {return this.headers["Content-Type"];}
			set {
				throw new NotSupportedException("Setting WebLibrary.HttpResponse.ContentType property is not supported");
			}
		}

		public string Date {
			get {return this.headers["Date"];}
		}

		public string Expires {
			get {return this.headers["Expires"];}
		}

		public override WebHeaderCollection Headers {
			get {return this.headers;}
		}

		/// <summary>
		/// Stored as major times 10 plus minor, for example 11 for HTTP/1.1, and 0 when no status
		/// line was parsed.
		/// </summary>
		public int HTTPVersion {
			get {return this.httpversion;}
		}

		public string Location {
			get {return this.headers["Location"];}
		}

		public string P3P {
			get {return this.headers["P3P"];}
		}

		public override Uri ResponseUri {
			get {return this.uri;}
		}

		public string SetCookie {
			get {return this.headers["Set-Cookie"];}
		}

		/// <summary>
		/// Stays 0 when the status line was missing or did not start with "http/".
		/// </summary>
		public int Status {
			get {return this.httpstatus;}
		}

		public HttpStatusCode StatusCode {
			get {return this.httpstatuscode;}
		}

		public string StatusString {
			get {return this.httpstatusstring;}
		}

		public string TransferEncoding {
			get {return this.headers["Transfer-Encoding"];}
		}

		public string Vary {
			get {return this.headers["Vary"];}
		}
	}
}
