using System;
using System.Collections;
using System.Text;

namespace WebLibrary
{
	/// <summary>
	/// An element of an HTML document: its tag, its attributes, the elements it holds and the text of
	/// its content. A run of text is an element with an empty tag.
	/// </summary>
	public class HTMLElement
	{
		private HTMLElement parent;
		private WebDocument document;
		private string tag = "";
		private string innertext = "";
		private HTMLElements subelements = new HTMLElements();
		private HTMLElementProperties properties = new HTMLElementProperties();

		public HTMLElement(HTMLElement parent, WebDocument document)
		{
			this.parent = parent;
			this.document = document;
		}

		/// <summary>
		/// The lower-case tag name; empty for a run of text.
		/// </summary>
		public string Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		/// <summary>
		/// The elements within this one.
		/// </summary>
		public HTMLElements SubElements
		{
			get
			{
				return subelements;
			}
		}

		/// <summary>
		/// The attributes, under their lower-case names.
		/// </summary>
		public HTMLElementProperties Properties
		{
			get
			{
				return properties;
			}
		}

		/// <summary>
		/// The text of the element's content without tags.
		/// </summary>
		public string InnerText
		{
			get
			{
				return innertext;
			}
		}

		public void SetInnerText(string Text)
		{
			innertext = Text;
		}

		/// <summary>
		/// Parses one node from index: a run of text, a comment, or a tag with its content up to its
		/// closing tag. OpenTags holds the tags of the open elements around it, null at the top level.
		/// Returns the count of characters taken, at least one.
		/// </summary>
		internal int InternalParse(string HTML, int index, int length, string LowerHTML, char[] chars, ArrayList OpenTags, Hashtable Tags, HTMLForms forms, Stack formstack)
		{
			int end = index + length;
			if(chars[index] != '<')
			{
				int next = HTML.IndexOf('<', index, length);
				innertext = HTML.Substring(index, (next == -1 ? end : next) - index);
				return innertext.Length;
			}
			if(string.CompareOrdinal(LowerHTML, index, "<!--", 0, 4) == 0)
			{
				int close = HTML.IndexOf("-->", index, length, StringComparison.Ordinal);
				if(close == -1)
				{
					throw new HTMLParseException("Comment not terminated at character " + index, null, HTML);
				}
				tag = "!--";
				return close + 3 - index;
			}
			if(index + 1 < end && chars[index + 1] == '/')
			{
				// A closing tag that matches no open element is passed over.
				return TagEnd(HTML, index, end) + 1 - index;
			}
			bool closed;
			int after = ReadTag(HTML, index, end, LowerHTML, chars, properties, out tag, out closed);
			if(formstack.Count > 0 && (tag == "input" || tag == "select" || tag == "textarea"))
			{
				((HTMLForm)formstack.Peek()).Fields.Add(this);
			}
			if(closed || tag.StartsWith("!") || Array.IndexOf(HTMLTagTypes.NoEndTags, tag) != -1)
			{
				return after - index;
			}
			Tags[tag] = (Tags[tag] == null ? 0 : (int)Tags[tag]) + 1;
			if(Array.IndexOf(HTMLTagTypes.NotParseable, tag) != -1)
			{
				int close = LowerHTML.IndexOf("</" + tag, after, end - after, StringComparison.Ordinal);
				innertext = HTML.Substring(after, (close == -1 ? end : close) - after);
				if(close == -1)
				{
					return end - index;
				}
				Tags[tag] = (int)Tags[tag] - 1;
				return TagEnd(HTML, close, end) + 1 - index;
			}

			// The content runs up to this element's closing tag; a closing tag of an enclosing
			// element ends it too, and is left to that element.
			ArrayList open = OpenTags == null ? new ArrayList() : OpenTags;
			open.Add(tag);
			StringBuilder text = new StringBuilder();
			int pos = after;
			while(pos < end)
			{
				if(string.CompareOrdinal(LowerHTML, pos, "<form ", 0, 6) == 0)
				{
					HTMLForm newform = new HTMLForm(document);
					pos += newform.InternalStartParse(HTML, pos, end - pos, LowerHTML, chars);
					forms[newform.Name] = newform;
					formstack.Push(newform);
					continue;
				}
				if(string.CompareOrdinal(LowerHTML, pos, "</form>", 0, 7) == 0)
				{
					HTMLForm form = (HTMLForm)formstack.Pop();
					forms[form.Name].InternalEndParse(HTML, pos, LowerHTML, chars);
					pos += 7;
					continue;
				}
				if(chars[pos] == '<' && pos + 1 < end && chars[pos + 1] == '/')
				{
					int close = TagEnd(HTML, pos, end);
					string closing = LowerHTML.Substring(pos + 2, close - pos - 2).Trim();
					if(closing == tag)
					{
						Tags[tag] = (int)Tags[tag] - 1;
						pos = close + 1;
						break;
					}
					if(open.Contains(closing))
					{
						break;
					}
				}
				HTMLElement element = new HTMLElement(this, document);
				pos += element.InternalParse(HTML, pos, end - pos, LowerHTML, chars, open, Tags, forms, formstack);
				subelements.Add(element);
				text.Append(element.innertext);
			}
			open.RemoveAt(open.Count - 1);
			innertext = text.ToString();
			return pos - index;
		}

		/// <summary>
		/// Returns the index of the '>' that ends the tag at index.
		/// </summary>
		private static int TagEnd(string HTML, int index, int end)
		{
			int close = HTML.IndexOf('>', index, end - index);
			if(close == -1)
			{
				throw new HTMLParseException("Tag not terminated at character " + index, null, HTML);
			}
			return close;
		}

		/// <summary>
		/// Reads the start tag at index: its lower-case name into Tag, its attributes into Properties,
		/// and whether it is written "&lt;x ... /&gt;" into Closed. Returns the index after its '>'.
		/// </summary>
		internal static int ReadTag(string HTML, int index, int end, string LowerHTML, char[] chars, HTMLElementProperties Properties, out string Tag, out bool Closed)
		{
			int i = index + 1;
			while(i < end && !char.IsWhiteSpace(chars[i]) && chars[i] != '>' && chars[i] != '/')
			{
				i++;
			}
			Tag = LowerHTML.Substring(index + 1, i - index - 1);
			Closed = false;
			while(true)
			{
				while(i < end && char.IsWhiteSpace(chars[i]))
				{
					i++;
				}
				if(i >= end)
				{
					throw new HTMLParseException("Tag not terminated at character " + index, null, HTML);
				}
				if(chars[i] == '>')
				{
					return i + 1;
				}
				if(chars[i] == '/')
				{
					Closed = i + 1 < end && chars[i + 1] == '>';
					i++;
					continue;
				}
				// An attribute: name="v", name='v', name=v or a bare name.
				int start = i;
				while(i < end && !char.IsWhiteSpace(chars[i]) && chars[i] != '=' && chars[i] != '>' && chars[i] != '/')
				{
					i++;
				}
				string name = LowerHTML.Substring(start, i - start);
				string value = "";
				while(i < end && char.IsWhiteSpace(chars[i]))
				{
					i++;
				}
				if(i < end && chars[i] == '=')
				{
					i++;
					while(i < end && char.IsWhiteSpace(chars[i]))
					{
						i++;
					}
					if(i < end && (chars[i] == '"' || chars[i] == '\''))
					{
						start = i + 1;
						i = HTML.IndexOf(chars[i], start, end - start);
						if(i == -1)
						{
							throw new HTMLParseException("Attribute value not terminated at character " + start, null, HTML);
						}
						value = HTML.Substring(start, i++ - start);
					}
					else
					{
						start = i;
						while(i < end && !char.IsWhiteSpace(chars[i]) && chars[i] != '>')
						{
							i++;
						}
						value = HTML.Substring(start, i - start);
					}
				}
				Properties[name] = value;
			}
		}
	}
}
