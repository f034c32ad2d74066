/*
 * Reports an HTML parse failure with its inner cause and keeps the HTML being parsed in the public
 * HTML field for callers.
 */
using System;

namespace WebLibrary
{
	/// <summary>
	/// General HTML parse exceptions.
	/// </summary>
	public class HTMLParseException : ApplicationException
	{
		public string HTML;

		public HTMLParseException(string Message, System.Exception InnerException, string HTML) : base(Message, InnerException)
		{
			this.HTML = HTML;
		}
	}
}
