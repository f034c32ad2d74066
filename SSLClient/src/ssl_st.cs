namespace SSLClient
{
	/// <summary>
	/// OpenSSL's SSL, the session; its layout is OpenSSL's own, so it is used only through pointers.
	/// </summary>
	public struct ssl_st
	{
	}
}
