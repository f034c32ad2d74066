using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SSLClient
{
	/// <summary>
	/// The native glue that SSLStream calls: each member calls the system's OpenSSL (libssl.so.3 and
	/// its libcrypto.so.3) through DllImport.
	/// </summary>
	internal unsafe static class OpenSSL
	{
		private const string SSL="libssl.so.3";
		private const string Crypto="libcrypto.so.3";
		public const ulong SSL_OP_IGNORE_UNEXPECTED_EOF=1<<7;
		private const int SSL_ERROR_ZERO_RETURN=6;

		[DllImport(SSL)]
		public static extern ssl_method_st* TLS_client_method();
		[DllImport(SSL)]
		public static extern ssl_ctx_st* SSL_CTX_new(ssl_method_st* method);
		[DllImport(SSL)]
		public static extern void SSL_CTX_free(ssl_ctx_st* ctx);
		[DllImport(SSL)]
		public static extern ulong SSL_CTX_set_options(ssl_ctx_st* ctx,ulong options);
		[DllImport(SSL)]
		public static extern ssl_st* SSL_new(ssl_ctx_st* ctx);
		[DllImport(SSL)]
		public static extern void SSL_free(ssl_st* ssl);
		[DllImport(SSL)]
		public static extern int SSL_set_fd(ssl_st* ssl,int fd);
		[DllImport(SSL)]
		public static extern int SSL_connect(ssl_st* ssl);
		[DllImport(SSL)]
		public static extern int SSL_shutdown(ssl_st* ssl);
		[DllImport(SSL)]
		private static extern int SSL_get_error(ssl_st* ssl,int ret);
		[DllImport(SSL)]
		private static extern int SSL_read_ex(ssl_st* ssl,sbyte* buf,nuint num,nuint* readbytes);
		[DllImport(SSL)]
		private static extern int SSL_write_ex(ssl_st* ssl,byte* buf,nuint num,nuint* written);
		[DllImport(Crypto)]
		private static extern ulong ERR_get_error();
		[DllImport(Crypto)]
		private static extern void ERR_error_string_n(ulong e,byte* buf,nuint len);

		/// <summary>
		/// Sends Count bytes of Buffer from Offset; returns 1 when all were sent, else 0.
		/// </summary>
		public static int SSL_write(ssl_st* ssl,byte[] Buffer,int Count,int Offset)
		{
			nuint written;
			fixed(byte* p=Buffer)
			{
				return SSL_write_ex(ssl,p+Offset,(nuint)Count,&written);
			}
		}

		/// <summary>
		/// Reads at most Count bytes into Buffer and stores how many came at bytesread; returns 1
		/// when any came, else 0.
		/// </summary>
		public static int SSL_read(ssl_st* ssl,sbyte[] Buffer,int Count,void* bytesread)
		{
			nuint read=0;
			int result;
			fixed(sbyte* p=Buffer)
			{
				result=SSL_read_ex(ssl,p,(nuint)Count,&read);
			}
			*(int*)bytesread=(int)read;
			return result;
		}

		/// <summary>
		/// Frees a native buffer.
		/// </summary>
		public static void FreeBuffer(sbyte* buffer)
		{
			Marshal.FreeHGlobal((IntPtr)buffer);
		}

		/// <summary>
		/// Throws SSLException with OpenSSL's own error text for the failed call's result, except
		/// when the peer has closed the connection, which is the end of the stream.
		/// </summary>
		public static void report_SSL_error(int error,ssl_st* ssl,string Class,string Method)
		{
			int code=SSL_get_error(ssl,error);
			if(code==SSL_ERROR_ZERO_RETURN)
			{
				return;
			}
			ulong e=ERR_get_error();
			if(e==0)
			{
				throw new SSLException(Class,Method,"SSL error "+code+", system error "+Marshal.GetLastSystemError());
			}
			byte* text=stackalloc byte[256];
			ERR_error_string_n(e,text,256);
			throw new SSLException(Class,Method,new string((sbyte*)text));
		}
	}
}
