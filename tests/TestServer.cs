using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Tests
{
	/// <summary>
	/// A server on 127.0.0.1 that the tests start: it takes connections one after another, over TLS
	/// with a self-signed certificate when asked, and hands each stream to Handler.
	/// </summary>
	public sealed class TestServer : IDisposable
	{
		private static readonly Lazy<X509Certificate2> certificate = new Lazy<X509Certificate2>(() =>
		{
			using ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
			CertificateRequest request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
			using X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
			return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
		});
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

		public TestServer(Action<Stream> Handler, bool Tls = false)
		{
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(() =>
			{
				while(true)
				{
					TcpClient client;
					try
					{
						client = listener.AcceptTcpClient();
					}
					catch(Exception)
					{
						return;
					}
					try
					{
						using(client)
						{
							Stream stream = client.GetStream();
							if(Tls)
							{
								SslStream ssl = new SslStream(stream);
								ssl.AuthenticateAsServer(certificate.Value);
								stream = ssl;
							}
							using(stream)
							{
								Handler(stream);
							}
						}
					}
					catch(Exception)
					{
					}
				}
			}) { IsBackground = true }.Start();
		}

		public int Port { get; }

		/// <summary>
		/// Reads one HTTP request: its head, then as many body bytes as its Content-Length says.
		/// </summary>
		public static string ReadRequest(Stream Stream)
		{
			MemoryStream head = new MemoryStream();
			while(!Encoding.ASCII.GetString(head.ToArray()).EndsWith("\r\n\r\n"))
			{
				int b = Stream.ReadByte();
				if(b == -1)
				{
					break;
				}
				head.WriteByte((byte)b);
			}
			string text = Encoding.ASCII.GetString(head.ToArray());
			int at = text.IndexOf("Content-Length: ", StringComparison.OrdinalIgnoreCase);
			if(at != -1)
			{
				byte[] body = new byte[int.Parse(text.Substring(at + 16, text.IndexOf('\r', at) - at - 16))];
				Stream.ReadExactly(body);
				text += Encoding.ASCII.GetString(body);
			}
			return text;
		}

		/// <summary>
		/// Writes Text to the stream as ASCII.
		/// </summary>
		public static void Send(Stream Stream, string Text)
		{
			Stream.Write(Encoding.ASCII.GetBytes(Text));
			Stream.Flush();
		}

		public void Dispose()
		{
			listener.Stop();
		}
	}
}
