using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace SSLClient
{
	unsafe public partial class SSLStream:System.IO.Stream
	{
		/// <summary>
		/// Keeps the connected socket, allocates the native write buffer and completes the TLS
		/// handshake over the socket. The server's certificate is not verified.
		/// </summary>
		private void CommonInitialization(Socket Socket,int BufferSize,int Timeout)
		{
			socket=Socket;
			socket.SendTimeout=Timeout;
			socket.ReceiveTimeout=Timeout;
			buffer=(sbyte*)Marshal.AllocHGlobal(BufferSize);
			bufsize=BufferSize;
			bufpos=0;
			method=OpenSSL.TLS_client_method();
			ctx=OpenSSL.SSL_CTX_new(method);
			OpenSSL.SSL_CTX_set_options(ctx,OpenSSL.SSL_OP_IGNORE_UNEXPECTED_EOF);
			ssl=OpenSSL.SSL_new(ctx);
			OpenSSL.SSL_set_fd(ssl,(int)socket.Handle);
			int error=OpenSSL.SSL_connect(ssl);
			if(error<=0)
			{
				OpenSSL.report_SSL_error(error,ssl,"SSLClient.SSLStream","ctor");
				throw new SSLException("SSLClient.SSLStream","ctor","The connection closed during the TLS handshake");
			}
		}
	}
}
