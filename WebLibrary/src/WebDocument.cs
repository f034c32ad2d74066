using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using SSLClient;

namespace WebLibrary
{
	/// <summary>Represents a web document. Parses an HTML string into properties and collections.</summary>
	public class WebDocument
	{
		HTMLElement body;
		string document;
		string domain;
		string folder;
		HTMLForms forms;
		string html;
		string protocol;
		WebSession session;

		/// <summary>Parses the HTML within the URL string into a web document and its properties.</summary>
		/// <param name="URL">A fully qualified address to be decomposed into its properties.</param>
		/// <param name="HTML">An HTML string to be parsed.</param>
		/// <param name="Session">A WebSession respresenting the session this document is a part of</param>
		public WebDocument( string URL, string HTML, WebSession Session )
		{
			// Session must not be null, because it is read before any parsing starts.
			if ( HTML == null ) throw new ApplicationException( "Null HTML passed to WebDocument constructor" );
			
			session = Session;

			// The raw HTML is written out only when the flag is set and a file name is given.
			// Write failures are swallowed, so this dump never stops a parse.
			if ( session.WriteParsed && session.ParsedFilename.Length > 0 )
			{
				try
				{
					StreamWriter writer = new StreamWriter( session.ParsedFilename, false );
					writer.Write( HTML );
					writer.Close();
				}
				catch( Exception ){}			
			}

			// Splits the address into protocol, domain, folder and document. A malformed address
			// throws ApplicationException here.
			this.URL = URL;
			html = HTML;
			// Body is a root with an empty tag. Each top-level element parsed below is appended to
			// it.
			body = new HTMLElement( null, this );
			body.Tag = "";
			forms = new HTMLForms();

			// Tags counts tags opened but not yet closed, across all top-level elements. Formstack
			// holds the open forms, so each "</form>" closes the most recently opened one.
			Hashtable Tags = new Hashtable();
			Stack formstack = new Stack();

			// Positions are used interchangeably in HTML, LowerHTML and chars. The lower-cased
			// copy only makes tag matching case-insensitive.
			string LowerHTML = HTML.ToLower();
			char[] chars = HTML.ToCharArray();
			int index = 0;

			while ( index < HTML.Length )
			{
				// Leading whitespace is skipped only for the form checks. The element branch still
				// parses from index.
				int i = index;
				while ( i < HTML.Length && char.IsWhiteSpace( chars[i] ) ) i++;

				if ( i < HTML.Length - 6 && LowerHTML.Substring( i, 6 ) == "<form " )
				{
					HTMLForm newform = new HTMLForm( this );
					// The return value is the count of characters consumed from i, so the next
					// pass starts after the form's opening tag.
					index = i + newform.InternalStartParse( HTML, i, HTML.Length - i, LowerHTML, chars ); 
					forms[ newform.Name ] = newform;
					formstack.Push( newform );
				}
				else if ( i <= HTML.Length - 7 && LowerHTML.Substring( i, 7 ) == "</form>" )
				{
					// A "</form>" with no open form pops an empty Stack and throws
					// InvalidOperationException.
					HTMLForm form = (HTMLForm)formstack.Pop();
					forms[ form.Name ].InternalEndParse( HTML, i, LowerHTML, chars );
					index = i + 7;
				}
				else
				{
					HTMLElement element = new HTMLElement( null, this );
					// InternalParse must consume at least one character, or this loop never
					// advances.
					index += element.InternalParse( HTML, index, HTML.Length - index, LowerHTML, chars, null, Tags, forms, formstack );

					// In strict mode every tag count must be back to zero after each top-level
					// element. Otherwise the whole HTML goes into the exception message.
					if ( !session.TolerateNoClosingTags )
					{
						foreach ( string s in Tags.Keys )
						{
							if ( (int)Tags[ s ] > 0 ) throw new ApplicationException( "Malformed HTML: closing tag " + s + " not encountered: " + HTML );
						}
					}

					body.SubElements.Add( element );
				}
			}

			// now for the "human" inner text. Copy the text between the tags from top to 
			// bottom, separating the pieces with single spaces.
			StringBuilder sb = new StringBuilder();
			index = 0;
			while ( index < HTML.Length )
			{
				// find the next tag
				int open = HTML.IndexOf( '<', index, HTML.Length - index );
				if ( open == -1 ) open = HTML.Length;

				// copy up to here
				if ( open > index )
				{
					// At most one space is added between pieces, e.g. "<b>Hi</b><i>there</i>"
					// gives "Hi there".
					if ( sb.Length > 0 && !char.IsWhiteSpace( sb[ sb.Length - 1 ] ) ) sb.Append( ' ' );
					sb.Append( HTML, index, open - index );
				}

				// now move to end of tag
				if ( open >= HTML.Length ) break;
				index = HTML.IndexOf( '>', open, HTML.Length - open ) + 1;

				// if invalid HTML, quit
				if ( index == 0 ) break;
			}

			body.SetInnerText( sb.ToString() );
			Regex r = new Regex( "<body[^>]+?>(?<Body>\\w+?)</body>", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline );
			Match m = r.Match( HTML );
			if ( m.Success ) body.SetInnerText( m.Groups[ "Body" ].Value ); 
		}

		// here begins the general webby stuff

		/// <summary>Returns an absolute URL given a relative URL and the URL of the containing document.</summary>
		/// <param name="URL">A relative or absolute URL.</param>
		public string GetAbsoluteURL( string URL ){ return GetAbsoluteURL( URL, protocol, domain, folder, document ); }

		/// <summary>Returns an absolute URL given a relative URL and the URL of the containing document.</summary>
		/// <param name="BaseURL">The URL of the document the URL is contained in.</param>
		/// <param name="URL">A relative or absolute URL.</param>
		public static string GetAbsoluteURL( string BaseURL, string URL )
		{
			// A malformed base address throws before any resolving is done.
			string protocol, domain, folder, document;
			GetParameters( BaseURL, out protocol, out domain, out folder, out document );
			return GetAbsoluteURL( URL, protocol, domain, folder, document );
		}
 
		/// <summary>Returns an absolute URL given a relative URL and the URL of the containing document.</summary>
		/// <param name="URL">A relative or absolute URL.</param>
		/// <param name="protocol">The protocol within the containing document's URL.</param>
		/// <param name="domain">The domain within the containing document's URL.</param>
		/// <param name="folder">The folder within the containing document's URL.</param>
		/// <param name="document">The document within the containing document's URL.</param>
		private static string GetAbsoluteURL( string URL, string protocol, string domain, string folder, string document )
		{
			// Addresses with these four schemes, matched case-insensitively, come back unchanged
			// apart from trimming.
			URL = URL.Trim();
			if ( URL.ToLower().StartsWith( "http://" ) || URL.ToLower().StartsWith( "https://" ) || URL.ToLower().StartsWith( "http2://" ) || URL.ToLower().StartsWith( "https2://" ) ) return URL;
			// Replace does not rescan its own output, so one pass turns "a/././b" into "a/./b".
			// The loop repeats until none remain.
			URL = URL.Replace( "\\", "/" );
			while ( URL.IndexOf( "/./" ) != -1 ) URL = URL.Replace( "/./", "/" );
			if ( URL.StartsWith( "./" ) ) URL = URL.Substring( 2 );

			string AbsoluteURL;		
			if ( URL.StartsWith( "/" ) ) 
				AbsoluteURL = protocol + "://" + domain + URL;
			else 
				AbsoluteURL = protocol + "://" + domain + folder + URL;

			while( AbsoluteURL.IndexOf( "/../" ) != -1 )
			{
				int index = AbsoluteURL.IndexOf( "/../" );
				int chop = AbsoluteURL.LastIndexOf( "/", index - 1 );
				index += 3;
				AbsoluteURL = AbsoluteURL.Substring( 0, chop ) + AbsoluteURL.Substring( index );
			}
			return AbsoluteURL;
		}
	
		/// <summary>Populates the URL properties based on the supplied string.</summary>
		/// <param name="url">A relative or absolute URL.</param>
		/// <param name="protocol">The protocol within the containing document's URL.</param>
		/// <param name="domain">The domain within the containing document's URL.</param>
		/// <param name="folder">The folder within the containing document's URL.</param>
		/// <param name="document">The document within the containing document's URL.</param>
		private static void GetParameters( string url, out string protocol, out string domain, out string folder, out string document )
		{
			// Backslashes are made forward slashes first, so "C:\dir\f.htm" parses like
			// "C:/dir/f.htm".
			if ( url == null ) throw new ApplicationException( "Null URL passed to set_URL" );
			url = url.Replace( "\\", "/" );
			
			// is it absolute url
			if ( url.IndexOf( "://" ) != -1 )
			{
				protocol = url.Substring( 0, url.IndexOf( "://" ) );
				url = url.Substring( url.IndexOf( "://" ) + 3 );

				if ( url.IndexOf("/") == -1 ) 
				{
					domain = url;
					folder = "/";
					document = "";
				}
				else
				{
					if ( url.IndexOf("/") > 0 ) 
					{
						domain = url.Substring( 0, url.IndexOf("/") );
					}
					else
					{
						domain = "";
					}

					url = url.Substring( url.IndexOf( "/" ) + 1 );
						
					// is it just a domain
					if ( url.IndexOf("/") == -1 ) 
					{
						// this test has to distinguish between three cases:
						//   http://domain.com  (use case 1)
						//   http://domain.com/folder  (use case 2)
						//   http://domain.com/file.ext  (use case 3)
						if ( url.IndexOf( "." ) == -1 )
						{
							// no "." indicates it must be case 2
							if ( url.Length > 0 ) 
							{
								folder = "/" + url + "/";
							}
							else
							{
								folder = "/";
							}
							document = "";
						}
						else
						{
							// "." implies it is either use case 1 or use case 3; can't tell
							folder = "/";
							document = url;
						}
					}
					else
					{
						// "/" implies definitely another level of depth is indicated
						if ( url.EndsWith( "/" ) )
						{
							// a folder without a document
							folder = "/" + url;
							document = "";
						}
						else
						{
							// a "." after the last "/" implies a document
							if ( url.LastIndexOf( "." ) > url.LastIndexOf( "/" ) )
							{
								// folder followed by a document
								folder = "/" + url.Substring( 0, url.LastIndexOf( "/" ) + 1 );
								document = url.Substring( url.LastIndexOf( "/" ) + 1 );
							}
							else
							{
								// must be a folder
								folder = "/" + url + "/";
								document = "";
							}
						}
					}
				}
			}
			else
			{
				// test for the case of C:\filename.htm or file:/folder.htm
				if ( url.IndexOf( ":/" ) == -1 ) throw new ApplicationException( "Malformed URL passed to set_URL: " + url );
				// For example, "C:/dir/f.htm" gives an empty protocol, domain "C:", folder "/dir/"
				// and document "f.htm".
				protocol = "";

				if ( url.IndexOf( ":/" ) > 0 ) 
				{
					domain = url.Substring( 0, url.IndexOf( ":/" ) + 1 );
				}
				else
				{
					domain = "";
				}

				url = url.Substring( url.IndexOf( ":/" ) + 2 );

				// is it just a domain
				if ( url.IndexOf("/") == -1 ) 
				{
					// this test has to distinguish between three cases:
					//   domain  (use case 1)
					//   file://folder (use case 2)
					//   file:///file.ext  (use case 3)
					if ( url.IndexOf( "." ) == -1 )
					{
						// no "." indicates it must be case 2
						folder = "/" + url + "/";
						document = "";
					}
					else
					{
						// "." implies it is either use case 1 or use case 3; can't tell
						folder = "/";
						document = url;
					}
				}
				else
				{
					// "/" implies definitely another level of depth is indicated
					if ( url.EndsWith( "/" ) )
					{
						// a folder without a document
						folder = "/" + url;
						document = "";
					}
					else
					{
						// a "." after the last "/" implies a document
						if ( url.LastIndexOf( "." ) > url.LastIndexOf( "/" ) )
						{
							// folder followed by a document
							folder = "/" + url.Substring( 0, url.LastIndexOf( "/" ) + 1 );
							document = url.Substring( url.LastIndexOf( "/" ) + 1 );
						}
						else
						{
							// must be a folder
							folder = "/" + url + "/";
							document = "";
						}
					}
				}
			}
		}

		/// <summary>Replaces standard character escape equivalents with their character counterparts.</summary>
		/// <param name="String">String to be decoded</param>
		public static string HTMLDecode( string String )
		{
			// The order matters. "&amp;" is decoded after the other entities, so "&amp;lt;" ends
			// as "&lt;", and "&amp;quot;" as "&quot;".
			String = String.Replace( "&quot;", "\"" );
			String = String.Replace( "&lt;", "<" );
			String = String.Replace( "&gt;", ">" );
			String = String.Replace( "&trade;", "\u2122" );
			String = String.Replace( "&nbsp;", "\xA0" );
			String = String.Replace( "&cent;", "¢" );
			String = String.Replace( "&pound;", "£" );
			String = String.Replace( "&curren;", "¤" );
			String = String.Replace( "&yen;", "¥" );
			String = String.Replace( "&brvbar;", "¦" );
			String = String.Replace( "&sect;", "§" );
			String = String.Replace( "&copy;", "©" );
			String = String.Replace( "&laquo;", "«" );
			String = String.Replace( "&not;", "¬" );
			String = String.Replace( "&reg;", "®" );
			String = String.Replace( "&deg;", "°" );
			String = String.Replace( "&plusmn;", "±" );
			String = String.Replace( "&sup2;", "²" );
			String = String.Replace( "&sup3;", "³" );
			String = String.Replace( "&micro;", "µ" );
			String = String.Replace( "&para;", "¶" );
			String = String.Replace( "&middot;", "·" );
			String = String.Replace( "&sup1;", "¹" );
			String = String.Replace( "&raquo;", "»" );
			String = String.Replace( "&frac14;", "¼" );
			String = String.Replace( "&frac12;", "½" );
			String = String.Replace( "&times;", "×" );
			String = String.Replace( "&divide;", "÷" );
			String = String.Replace( "&amp;", "&" );

			// Only escapes whose first digit is 0-9 or a-d and whose second is a hex digit are
			// decoded, e.g. "%41" becomes "A". Each match replaces every copy of that escape in
			// the string.
			int Index = String.IndexOf( '%' );
			// Two characters must follow the '%' for an escape to be read.
			while ( Index != -1 && Index < String.Length - 2 )
			{
				if ( ( char.IsDigit( String[ Index + 1 ] ) || ( char.ToLower( String[ Index + 1 ] ) >= 'a' && char.ToLower( String[ Index + 1 ] ) <= 'd' ) ) && ( char.IsDigit( String[ Index + 2 ] ) || ( char.ToLower( String[ Index + 2 ] ) >= 'a' && char.ToLower( String[ Index + 2 ] ) <= 'f' ) ) )
				{
					try
					{
						// Digits that are not ASCII pass the test above but fail the conversion,
						// and that escape is left as it is.
						String = String.Replace( String.Substring( Index, 3), Convert.ToString( Convert.ToChar( Convert.ToInt32( String.Substring( Index + 1, 2 ), 16 ) ) ) );
					}
					catch( Exception ){}
				}
				// The search resumes after the decoded character, so "%2541" gives "%41" rather
				// than "A". Replacing every copy may have left the string shorter than that.
				Index = String.IndexOf( '%', Math.Min( Index + 1, String.Length ) );
			}

			return String;
		}
		
		/// <summary>Replaces characters with %-escapes for URLs.</summary>
		/// <param name="String">String to be encoded</param>
		public static string HTMLEncode( string String )
		{
			// define a string builder
			StringBuilder sb = new StringBuilder();

			// get the string...
			char[] chars = String.ToCharArray( );

			// empty strings are pointless ...
			if ( chars.GetLength( 0 ) == 0 ) return "";

			// for each character, determine if it is one we don't need encoded per the rules
			for ( int count = chars.GetLowerBound( 0 ); count <= chars.GetUpperBound( 0 ); count++ )
			{
				// go byte by byte; characters out of range for legal URLs are dropped
				if ( chars[ count ] < 256 )
				{
					// Letters from the 0-255 range, such as 'é', pass through unescaped.
					if ( char.IsLetterOrDigit( chars[ count ] ) )
					{
						// we're just putting this here as a shortcut already... this statement all by itself would 
						// make no difference
						sb.Append( chars[ count ] );
					}
					else if ( chars[ count ] == ' ' ) 
					{
						// convert spaces to plus signs
						// could also leave as-is and let the computer sort it out, but since we're really going for 
						// a compromise of portability vs. maybe-break-something, we'll do this
						sb.Append("+");
					}
					else if ( chars[ count ] == '-' )
					{
						// also expressly required to be ignored
						sb.Append( "-" );
					}
					else if ( chars[ count ] == '_' )
					{
						// also expressly required to be ignored
						sb.Append( "_" );
					}
					else if ( chars[ count ] == '.' )
					{
						// also expressly required to be ignored
						sb.Append( "." );
					}
					else if ( chars[ count ] == '&' && String.IndexOf( ';', count ) != -1 )
					{
						// if it is a character entity e.g. &quot;, character-convert it
						// if it is NOT a character entity, as when someone searches for an ampersand, default to %26
						string identifier = String.Substring( count, String.IndexOf( ';', count ) + 1 - count ).ToLower();
						// The builder's length before the entity checks shows whether any entity
						// was recognised.
						int length = sb.Length;

						// the supported character entities
						if ( identifier.CompareTo( "&quot;" ) == 0 )
							sb.Append( "%22" );
						else if ( identifier.CompareTo( "&amp;" ) == 0 )
							sb.Append( "%26" );
						else if ( identifier.CompareTo( "&lt;" ) == 0 )
							sb.Append( "%3C" );
						else if ( identifier.CompareTo( "&gt;" ) == 0 )
							sb.Append( "%3E" );
						else if ( identifier.CompareTo( "&trade;" ) == 0 )
							sb.Append( "%99" );
						else if ( identifier.CompareTo( "&nbsp;" ) == 0 )
							sb.Append( "%A0" );
						else if ( identifier.CompareTo( "&cent;" ) == 0 )
							sb.Append( "%A2" );
						else if ( identifier.CompareTo( "&pound;" ) == 0 )
							sb.Append( "%A3" );
						else if ( identifier.CompareTo( "&curren;" ) == 0 )
							sb.Append( "%A4" );
						else if ( identifier.CompareTo( "&yen;" ) == 0 )
							sb.Append( "%A5" );
						else if ( identifier.CompareTo( "&brvbar;" ) == 0 )
							sb.Append( "%A6" );
						else if ( identifier.CompareTo( "&sect;" ) == 0 )
							sb.Append( "%A7" );
						else if ( identifier.CompareTo( "&copy;" ) == 0 )
							sb.Append( "%A9" );
						else if ( identifier.CompareTo( "&laquo;" ) == 0 )
							sb.Append( "%AB" );
						else if ( identifier.CompareTo( "&not;" ) == 0 )
							sb.Append( "%AC" );
						else if ( identifier.CompareTo( "&reg;" ) == 0 )
							sb.Append( "%AE" );
						else if ( identifier.CompareTo( "&deg;" ) == 0 )
							sb.Append( "%B0" );
						else if ( identifier.CompareTo( "&plusmn;" ) == 0 )
							sb.Append( "%B1" );
						else if ( identifier.CompareTo( "&sup2;" ) == 0 )
							sb.Append( "%B2" );
						else if ( identifier.CompareTo( "&sup3;" ) == 0 )
							sb.Append( "%B3" );
						else if ( identifier.CompareTo( "&micro;" ) == 0 )
							sb.Append( "%B5" );
						else if ( identifier.CompareTo( "&para;" ) == 0 )
							sb.Append( "%B6" );
						else if ( identifier.CompareTo( "&middot;" ) == 0 )
							sb.Append( "%B7" );
						else if ( identifier.CompareTo( "&sup1;" ) == 0 )
							sb.Append( "%B9" );
						else if ( identifier.CompareTo( "&raquo;" ) == 0 )
							sb.Append( "%BB" );
						else if ( identifier.CompareTo( "&frac14;" ) == 0 )
							sb.Append( "%BC" );
						else if ( identifier.CompareTo( "&frac12;" ) == 0 )
							sb.Append( "%BD" );
						else if ( identifier.CompareTo( "&times;" ) == 0 )
							sb.Append( "%D7" );
						else if ( identifier.CompareTo( "&divide;" ) == 0 )
							sb.Append( "%F7" );

						// if none of the character entities are found, the "%26" is default
						if ( length == sb.Length ) 
						{
							// Only the '&' is escaped. The rest of the unrecognised entity is
							// encoded character by character on later passes.
							sb.Append( "%26" );
						}
						else
						{
							// if we did append, we need to skip count up to the next location
							count += identifier.Length - 1;
						}
					}
					else
					{
						// Characters below 256 always give two uppercase hex digits, e.g. '/' (47)
						// gives "%2F" and '\n' (10) gives "%0A".
						sb.AppendFormat( "%{0}{1}", Convert.ToString( chars[ count ] / 16, 16 ).ToUpper(), Convert.ToString( chars[ count ] % 16, 16 ).ToUpper() );
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>Returns the document body.</summary>		
		public HTMLElement Body 
		{
			get{ return body; }
		}

		/// <summary>Returns the document (file, usually) name.</summary>
		public string Document
		{
			get{ return document; }	
		}

		/// <summary>Returns the domain name of the containing document.</summary>
		public string Domain
		{
			get{ return domain; }
		}

		/// <summary>Returns the folder name of the containing document.</summary>
		public string Folder
		{
			get{ return folder; }
		}

		/// <summary>Returns the forms in the document.</summary>
		public HTMLForms Forms
		{
			get{ return forms; }
			set{ forms = value; }
		}
		
		/// <summary>Returns the raw HTML text of the containing document.</summary>
		public string HTML
		{
			get{ return html; }
		}

		/// <summary>Returns the protocol of the containing document.</summary>
		public string Protocol
		{
			get{ return protocol; }
		}

		/// <summary>Returns the session this document was generated in.</summary>
		public WebSession Session
		{
			get{ return session; }
		}

		/// <summary>Returns the URL of the containing document.</summary>
		public string URL
		{
			set{ GetParameters( value, out protocol, out domain, out folder, out document ); }
			get{ return protocol + "://" + domain + folder + document; }
		}
	}

}
