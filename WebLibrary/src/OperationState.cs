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
			// for an array means the same instance; two nulls are equal.
			return obj is OperationState && URL == ((OperationState)obj).URL && object.Equals( Data, ((OperationState)obj).Data ) && BinaryOutput == ((OperationState)obj).BinaryOutput && object.Equals( Request, ((OperationState)obj).Request ); 
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
	}	
}
