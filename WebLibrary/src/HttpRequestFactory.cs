using System;
using System.Net;

namespace WebLibrary
{
	/// <summary>A WebRequest factory.</summary>
	public class HttpRequestFactory : IWebRequestCreate
	{
        /// <summary>Generates a Webrequest for a supplied URI.</summary>
		public WebRequest Create(Uri uri)
		{
			// Every URI given to this factory yields an HttpRequest, whatever its scheme.
			return new HttpRequest(uri);
		}
	}
}
