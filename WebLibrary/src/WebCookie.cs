using System;

namespace WebLibrary{
/// <summary>
/// A cookie object for storing cookie-format data, and for passing a cookie to or from the web server
/// </summary>
[Serializable]
public class WebCookie
{
	/// <summary>
	/// The domain of the cookie
	/// </summary>
	public string Domain;
	/// <summary>
	/// The Expires value of the cookie, if it has one
	/// </summary>
	public DateTime Expires;
	/// <summary>
	/// The name of the cookie
	/// </summary>
	public string Name;
	/// <summary>
	/// The Path value of the cookie
	/// </summary>
	public string Path;
	/// <summary>
	/// True if this cookie is a secure cookie, which sends its data under SSL encryption
	/// </summary>
	public bool Secure;
	/// <summary>
	/// True if this is a session cookie
	/// </summary>
	public bool Session;
	/// <summary>
	/// The raw value of the cookie
	/// </summary>
	public string Value;
	/// <summary>
	/// Constructs an empty cookie, suitable for placing data in before sending to a server
	/// </summary>
	public WebCookie()
	{
	}
}}
