/*
 * Presents a TLS session, run through native OpenSSL calls, as a forward-only Stream. Constructors
 * either take a socket or resolve a host name or IP literal and connect first, and both paths end
 * in the socket overload of CommonInitialization. Writes collect in an unmanaged buffer that Flush
 * sends, so data leaves only on Flush or Close. Close sends pending bytes, then frees the session,
 * context, socket and buffer, nulling each pointer so a repeat Close skips the native frees.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace SSLClient
{
	public unsafe partial class SSLStream:System.IO.Stream
	{
		private Socket socket;
		private ssl_ctx_st* ctx;
		private ssl_method_st* method;
		private ssl_st* ssl;

		/// <summary>
		/// Unmanaged write buffer of bufsize bytes; bufpos counts the bytes waiting in it, and
		/// Write keeps it between 0 and bufsize.
		/// </summary>
		private sbyte* buffer;
		private int bufpos;
		private int bufsize;

		private void CommonInitialization(string Address,int Port,int BufferSize,int Timeout)
		{
			IPAddress a;
			try
			{
				// A literal address is used as is; any text that fails to parse falls through to a
				// DNS lookup.
				a=IPAddress.Parse(Address);
			}
			catch(FormatException ex1)
			{
				IPHostEntry iphe=Dns.GetHostEntry(Address);
				if(iphe.AddressList.Length>0)
				{
					// Only the first resolved address is tried; later entries are never attempted.
					a=iphe.AddressList[0];
				}
				else
				{
					throw new SSLException("SSLClient.SSLStream","ctor","Address passed to SSLClient constructor is neither valid IP address or valid domain name",ex1);
				}
			}
			// The socket is made once the address is known, and closed when it cannot connect.
			socket=new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.IP);
			try
			{
				socket.Connect(new IPEndPoint(a,Port));
			}
			catch
			{
				// Closing before the rethrow keeps a failed connect from leaving the socket open,
				// and the caller still gets the original exception.
				socket.Close();
				throw;
			}
			CommonInitialization(socket,BufferSize,Timeout);
		}

		public SSLStream(Socket Socket,int BufferSize,int Timeout)
		{
			CommonInitialization(Socket,BufferSize,Timeout);
		}
		public SSLStream(Socket Socket,int Timeout)
		{
			// Defaults are a 200000-byte buffer and a timeout of 5000.
			CommonInitialization(Socket,200000,Timeout);
		}
		public SSLStream(Socket Socket)
		{
			CommonInitialization(Socket,200000,5000);
		}
		
		public SSLStream(string Address,int Port,int BufferSize,int Timeout)
		{
			CommonInitialization(Address,Port,BufferSize,Timeout);
		}
		public SSLStream(string Address,int Port,int Timeout)
		{
			CommonInitialization(Address,Port,200000,Timeout);
		}
		public SSLStream(string Address,int Port)
		{
			CommonInitialization(Address,Port,200000,5000);
		}

		public override bool CanRead{get {return true;}}
		public override bool CanSeek {get {return false;}}
		public override bool CanWrite {get {return true;}}

		public override long Length
		{
			get
			{
				throw new NotSupportedException("SSLClient.SSLStream does not support seeking");
			}
		}
		public override long Position
		{
			get
			{
				throw new NotSupportedException("SSLClient.SSLStream does not support seeking");
			}
			set
			{
				throw new NotSupportedException("SSLClient.SSLStream does not support seeking");
			}
		}

		public override void Write(byte[] Buffer,int Offset,int Count)
		{
			if(Buffer==null)
			{
				throw new ArgumentNullException("Buffer");
			}
			if(Offset<0||Count<0||Count>Buffer.Length-Offset)
			{
				throw new ArgumentOutOfRangeException("Count","Offset and Count do not describe a valid range of Buffer");
			}
			// If the new data cannot fit beside what is buffered, the pending bytes go out first,
			// e.g. bufsize 10, bufpos 6, Count 5 flushes the 6 bytes before copying the 5.
			if(bufpos+Count>bufsize)
			{
				Flush();
			}
			int written=0;
			while(written<Count)
			{
				// Data longer than the buffer goes out in buffer-sized pieces, each full buffer
				// flushed before the next piece is copied.
				if(bufpos>=bufsize)
				{
					Flush();
				}
				int n=Math.Min(Count-written,bufsize-bufpos);
				// Stops an endless loop when Flush returns without emptying the buffer or bufsize
				// is zero.
				if(n<=0)
				{
					throw new IOException("SSLClient.SSLStream could not make room in its write buffer");
				}
				int i;
				for(i=0;i<n;i++)
				{
					buffer[bufpos+i]=(sbyte)Buffer[i+Offset+written];
				}
				bufpos+=n;
				written+=n;
			}
		}

		public override long Seek(long Offset,System.IO.SeekOrigin Origin)
		{
			throw new NotSupportedException("SSLClient.SSLStream does not support seeking");
		}
		public override void SetLength(long Value)
		{
			throw new NotSupportedException("SSLClient.SSLStream does not support seeking");
		}


		public override void Close()
		{
			try
			{
				// Bytes written but not yet flushed are sent before the session ends.
				if(ssl!=null&&bufpos>0)
				{
					Flush();
				}
			}
			finally
			{
				// Runs even if the last flush throws; SSL_shutdown sends the close alert before
				// the session is freed, and the session goes before its context.
				if(ssl!=null)
				{
					OpenSSL.SSL_shutdown(ssl);
					OpenSSL.SSL_free(ssl);
					ssl=null;
				}
				if(ctx!=null)
				{
					OpenSSL.SSL_CTX_free(ctx);
					ctx=null;
				}
				socket.Close();
				if(buffer!=null)
				{
					OpenSSL.FreeBuffer(buffer);
					buffer=null;
				}
			}
		}
	}
}
