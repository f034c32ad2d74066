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
			method=Module1.TLS_client_method();
			ctx=Module1.SSL_CTX_new(method);
			Module1.SSL_CTX_set_options(ctx,Module1.SSL_OP_IGNORE_UNEXPECTED_EOF);
			ssl=Module1.SSL_new(ctx);
			Module1.SSL_set_fd(ssl,(int)socket.Handle);
			int error=Module1.SSL_connect(ssl);
			if(error<=0)
			{
				Module1.report_SSL_error(error,ssl,"SSLClient.SSLStream","ctor");
				throw new SSLException("SSLClient.SSLStream","ctor","The connection closed during the TLS handshake");
			}
		}
	}
}
