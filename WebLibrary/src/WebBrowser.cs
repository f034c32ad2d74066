using System;
using System.Net;
using System.Net.Sockets;
using SSLClient;

namespace WebLibrary
{
	/// <summary>Processes HTML document state.</summary>
	/// <param name="URL">The fully-qualified URL of the processed document (not necessarily the requested URL).</param>
	/// <param name="InputData">The HTTP POST strings sent to the server.</param>
	/// <param name="OutputData">The resulting data returned from the server.</param>
	/// <param name="Response">The WebResponse associated with the document. This will be of type HttpResponse unless the document was downloaded by means of a custom WebRequest, in which case you can cast to the relevant type.</param>
	public delegate void OperationCompletedDelegate( string URL, byte[] InputData, byte[] OutputData, WebResponse Response ); 

	/// <summary>Handles operation errors.</summary>
	/// <param name="URL">The fully-qualified URL of the failed request.</param>
	/// <param name="InputData">The HTTP POST strings sent to the server.</param>
	/// <param name="Exception">The Exception associated with the failed request.</param>
	/// <param name="Response">The WebResponse associated with the document. This will be of type HttpResponse unless the document was downloaded by means of a custom WebRequest, in which case you can cast to the relevant type.</param>
	public delegate void OperationErrorDelegate( string URL, byte[] InputData, Exception Exception, WebResponse Response );

	/// <summary>Handles modification of text after it has been downloaded, but before it has been processed.</summary>
	public delegate string PreProcessHTMLDelegate( string HTML );
}
