/*
 * Sends the whole write buffer in one SSL_write call, after copying it into a managed byte array.
 */
using System.Net.Sockets;
using System.IO;

namespace SSLClient
{
	unsafe public partial class SSLStream:System.IO.Stream
	{
		public override void Flush()
		{
			if(ssl==null)
			{
				throw new SSLException("SSLClient.SSLStream","Flush","Attempt to write to closed SSL stream");
			}
			byte[] bytearray=new byte[bufsize];
			fixed(byte* buffer2=bytearray)
			{
				int t=0;
				if(0<bufpos)
				{
					do
					{
						buffer2[t]=(byte)buffer[t];
						t=t+1;
					}while(t<bufpos);
				}
			}
			int error;
			error=OpenSSL.SSL_write(ssl,bytearray,bufpos,0);
			// bufpos is reset only on success; on failure the bytes stay buffered for
			// report_SSL_error to handle.
			if(error>0)
			{
				bufpos=0;
				return;
			}
			OpenSSL.report_SSL_error(error,ssl,"SSLClient.SSLStream","Flush");
		}
	}
}
