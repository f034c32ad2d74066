namespace SSLClient
{
	/// <summary>
	/// OpenSSL's SSL_CTX, the client context; its layout is OpenSSL's own, so it is used only through pointers.
	/// </summary>
	public struct ssl_ctx_st
	{
	}
}
