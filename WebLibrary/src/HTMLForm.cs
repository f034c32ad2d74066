using System;

namespace WebLibrary
{
	/// <summary>
	/// A form of an HTML document: its attributes (name, action, method) and its fields.
	/// </summary>
	public class HTMLForm
	{
		private WebDocument document;
		private HTMLElementProperties properties = new HTMLElementProperties();
		private HTMLElements fields = new HTMLElements();
		private int start;
		private string html;

		public HTMLForm(WebDocument document)
		{
			this.document = document;
		}

		/// <summary>
		/// The form's name attribute.
		/// </summary>
		public string Name
		{
			get
			{
				return properties["name"];
			}
		}

		/// <summary>
		/// The attributes of the form's start tag, under their lower-case names.
		/// </summary>
		public HTMLElementProperties Properties
		{
			get
			{
				return properties;
			}
		}

		/// <summary>
		/// The input, select and textarea elements met while this was the innermost open form.
		/// </summary>
		public HTMLElements Fields
		{
			get
			{
				return fields;
			}
		}

		/// <summary>
		/// The form's HTML from its start tag through its closing tag; null until that is read.
		/// </summary>
		public string HTML
		{
			get
			{
				return html;
			}
		}

		/// <summary>
		/// Reads the form's start tag at index; returns its length.
		/// </summary>
		internal int InternalStartParse(string HTML, int index, int length, string LowerHTML, char[] chars)
		{
			string tag;
			bool closed;
			start = index;
			return HTMLElement.ReadTag(HTML, index, index + length, LowerHTML, chars, properties, out tag, out closed) - index;
		}

		/// <summary>
		/// Ends the form at its "&lt;/form&gt;", which stands at index.
		/// </summary>
		internal void InternalEndParse(string HTML, int index, string LowerHTML, char[] chars)
		{
			html = HTML.Substring(start, index + 7 - start);
		}
	}
}
