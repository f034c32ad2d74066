/*
 * Tests SSLStream against TestServer handlers that speak TLS when passed true, or plain text
 * otherwise. The cases cover buffered writes with offsets, Flush and Close, reads that return 0 at
 * the end of the stream, both constructors, a failed handshake and unsupported seeking.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SSLClient;
using Xunit;

namespace Tests
{
	public class SSLStreamTests
	{
		[Fact]
		public void AddressConstructorWritesFlushesAndReadsToTheEnd()
		{
			string received = null;
			using TestServer server = new TestServer(stream =>
			{
				byte[] buffer = new byte[11];
				stream.ReadExactly(buffer);
				received = Encoding.ASCII.GetString(buffer);
				TestServer.Send(stream, "pong");
			}, true);
			SSLStream ssl = new SSLStream("127.0.0.1", server.Port, 1000, 5000);
			ssl.Write(Encoding.ASCII.GetBytes("hello "), 0, 6);
			// Offset 2 and count 5 take "world" from "xxworldxx", so the server's 11-byte read
			// sees "hello world".
			ssl.Write(Encoding.ASCII.GetBytes("xxworldxx"), 2, 5);
			ssl.Flush();
			byte[] reply = new byte[100];
			int count = 0;
			int n;
			// Reading continues until 0, which is expected once the server has answered and
			// closed.
			while((n = ssl.Read(reply, count, reply.Length - count)) > 0)
			{
				count += n;
			}
			ssl.Close();
			Assert.Equal("hello world", received);
			Assert.Equal("pong", Encoding.ASCII.GetString(reply, 0, count));
		}

		[Fact]
		public void WritesLargerThanTheBufferArriveInOrder()
		{
			byte[] data = new byte[5000];
			new Random(1).NextBytes(data);
			byte[] received = new byte[data.Length];
			using TestServer server = new TestServer(stream => stream.ReadExactly(received), true);
			SSLStream ssl = new SSLStream("127.0.0.1", server.Port, 1024, 5000);
			// Writes of 3000 and 2000 bytes both exceed the 1024 given to the constructor, yet
			// must arrive whole and in order.
			ssl.Write(data, 0, 3000);
			ssl.Write(data, 3000, data.Length - 3000);
			ssl.Flush();
			// Nothing is sent back and the handler ends after its read, so 0 is expected rather
			// than a blocked read.
			Assert.Equal(0, ssl.Read(new byte[10], 0, 10));
			ssl.Close();
			Assert.Equal(data, received);
		}

		[Fact]
		public void CloseSendsWhatWasWrittenButNotFlushed()
		{
			byte[] received = new byte[5];
			ManualResetEvent done = new ManualResetEvent(false);
			using TestServer server = new TestServer(stream =>
			{
				stream.ReadExactly(received);
				done.Set();
			}, true);
			SSLStream ssl = new SSLStream("127.0.0.1", server.Port, 1024, 5000);
			// Flush runs on an empty buffer first; the later write is left unflushed, for Close to
			// send.
			ssl.Flush();
			ssl.Write(Encoding.ASCII.GetBytes("hello"), 0, 5);
			ssl.Close();
			Assert.True(done.WaitOne(10000));
			Assert.Equal("hello", Encoding.ASCII.GetString(received));
		}

		/// <summary>
		/// With a close_notify the second read must return 0 through SSL_ERROR_ZERO_RETURN; without
		/// one, it relies on SSL_OP_IGNORE_UNEXPECTED_EOF.
		/// </summary>
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SocketConstructorReadsZeroOnceThePeerCloses(bool CloseAlert)
		{
			using TestServer server = new TestServer(stream =>
			{
				TestServer.Send(stream, "bye");
				if(CloseAlert)
				{
					((SslStream)stream).ShutdownAsync().Wait();
				}
			}, true);
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(IPAddress.Loopback, server.Port);
			SSLStream ssl = new SSLStream(socket);
			byte[] reply = new byte[10];
			Assert.Equal(3, ssl.Read(reply, 0, 10));
			Assert.Equal(0, ssl.Read(reply, 0, 10));
			ssl.Close();
		}

		[Fact]
		public void PlainTextInsteadOfTlsThrowsSSLException()
		{
			using TestServer server = new TestServer(stream => TestServer.Send(stream, "HTTP/1.0 400 Bad Request\r\n\r\nplain text, not TLS\r\n"));
			// The plain-text reply makes the handshake fail inside the constructor, and the
			// message carries "ctor" as report_SSL_error formats it.
			SSLException e = Assert.Throws<SSLException>(() => new SSLStream("127.0.0.1", server.Port));
			Assert.Contains("ctor", e.Message);
		}

		[Fact]
		public void SeekingThrowsNotSupportedException()
		{
			using TestServer server = new TestServer(stream => stream.ReadByte(), true);
			SSLStream ssl = new SSLStream("127.0.0.1", server.Port, 5000);
			Assert.Throws<NotSupportedException>(() => ssl.Seek(0, SeekOrigin.Begin));
			// Length is a property, so the lambda only reads it in order to raise the exception.
			Assert.Throws<NotSupportedException>(() => ssl.Length);
			ssl.Close();
		}
	}
}
