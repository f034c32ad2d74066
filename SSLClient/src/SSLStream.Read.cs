/*
 * Fills the caller's array from one SSL_read call through a temporary array and a by-reference
 * byte count.
 */
using System;
using System.Net.Sockets;
using System.IO;

namespace SSLClient
{
	unsafe public partial class SSLStream:System.IO.Stream
	{
		public override int Read(byte[] Buffer,int Offset,int Count)
		{
			if(ssl==null)
			{
				throw new SSLException("SSLClient.SSLStream","Flush","Attempt to write to closed SSL stream");
			}
			sbyte[] received=new sbyte[Count];
			Meltara.SSL.int32BYREF bytesread=new Meltara.SSL.int32BYREF();
			int error;
			error=OpenSSL.SSL_read(ssl,received,Count,(void*)bytesread);
			
			// Bytes are copied only on success with a count within Count; otherwise the error is
			// reported and Read returns 0.
			if(*(int*)(bytesread)<=Count&&error>0)
			{
				for(int i=0;i<*(int*)(bytesread);i++)
				{
					Buffer[i+Offset]=(byte)received[i];
				}
				return *(int*)(bytesread);
			}
			OpenSSL.report_SSL_error(error,ssl,"SSLClient.SSLStream","Read");
			return 0;

		}

	}
}
