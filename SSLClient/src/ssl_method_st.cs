namespace SSLClient
{
	/// <summary>
	/// OpenSSL's SSL_METHOD, the protocol method; its layout is OpenSSL's own, so it is used only through pointers.
	/// </summary>
	public struct ssl_method_st
	{
	}
}
