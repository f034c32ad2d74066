using System;

namespace SSLClient
{
	/// <summary>
	/// Thrown when the SSL stream or OpenSSL fails; the message names the class and method that failed.
	/// </summary>
	public class SSLException : Exception
	{
		public SSLException(string Class,string Method,string Message):base(Class+"."+Method+": "+Message)
		{
		}
		public SSLException(string Class,string Method,string Message,Exception InnerException):base(Class+"."+Method+": "+Message,InnerException)
		{
		}
	}
}
