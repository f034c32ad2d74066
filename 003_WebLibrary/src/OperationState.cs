using System;
using System.Net;
using System.Net.Sockets;
using SSLClient;

namespace WebLibrary
{
	/// <summary>Holds the state of a web operation.</summary>
	public class OperationState
	{
		public bool BinaryOutput;
		public bool Cancelled;
		public byte[] Data;
		public WebRequest Request;
		public string URL;

		public override bool Equals(object obj)
		{
			// Cancelled plays no part in equality. Data and Request use their own Equals, which
			// for an array means the same instance.
			return obj is OperationState && URL == ((OperationState)obj).URL && Data.Equals( ((OperationState)obj).Data ) && BinaryOutput == ((OperationState)obj).BinaryOutput && Request.Equals( ((OperationState)obj).Request ); 
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
	}	
}
