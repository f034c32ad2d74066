using System;

namespace WebLibrary
{
	/// <summary>
	/// The settings of a browsing session that its documents are parsed under.
	/// </summary>
	public class WebSession
	{
		/// <summary>
		/// True to write the HTML of each parsed document to ParsedFilename.
		/// </summary>
		public bool WriteParsed;
		/// <summary>
		/// The file that parsed HTML is written to; empty writes none.
		/// </summary>
		public string ParsedFilename = "";
		/// <summary>
		/// True to accept elements whose closing tag never comes; false throws ApplicationException for them.
		/// </summary>
		public bool TolerateNoClosingTags;
	}
}
