/*
 * Parses HTML strings into WebDocument trees without any network. The session's
 * TolerateNoClosingTags decides whether an unclosed tag throws or is accepted. Find and Tags walk
 * the resulting HTMLElement tree, so the tests can assert its shape. From that shape the tests
 * read these rules: text between tags becomes children with an empty tag, and tag names come out
 * lowercase. They also check forms, parse errors, writing the parsed HTML to a file, and
 * integer-typed properties driven by the static HTMLParameterTypes.
 */
using System;
using System.IO;
using System.Linq;
using WebLibrary;
using Xunit;

namespace Tests
{
	public class WebDocumentTests
	{
		private const string Page =
			"<!DOCTYPE html>\n<HTML>\n<head><title>Order</title><meta charset=\"utf-8\">" +
			"<script type=\"text/javascript\">var s = \"<p>\" + x + \"</p>\";</script></head>\n" +
			"<body class='main'>\n<div id=outer><p>Hello <B>there</b></p><img src=\"/a.png\" alt=\"A\"></div>\n" +
			"<!-- a comment -->\n<table><tr><td><form name=\"buy\" action=\"/buy\" method=\"post\">" +
			"<input type=\"text\" name=\"qty\" value=\"2\" /><select name=\"seat\"><option value=\"A1\">A1</option></select>" +
			"</form></td></tr></table>\n</body>\n</HTML>";

		/// <summary>
		/// The URL only gives the document its address; the HTML comes from the string.
		/// </summary>
		private static WebDocument Parse(string HTML, bool Tolerate)
		{
			WebSession session = new WebSession();
			session.TolerateNoClosingTags = Tolerate;
			return new WebDocument("http2://127.0.0.1/shop/order.html", HTML, session);
		}

		/// <summary>
		/// Depth-first pre-order search that returns the first element, the root included, whose
		/// Tag equals Tag exactly, or null if none does. Callers pass lowercase names because the
		/// parser is expected to lowercase tags ("&lt;B&gt;" is found as "b").
		/// </summary>
		private static HTMLElement Find(HTMLElement Element, string Tag)
		{
			if(Element.Tag == Tag)
			{
				return Element;
			}
			foreach(HTMLElement e in Element.SubElements)
			{
				HTMLElement found = Find(e, Tag);
				if(found != null)
				{
					return found;
				}
			}
			return null;
		}

		[Fact]
		public void PageParsesIntoElementsAndForms()
		{
			WebDocument document = Parse(Page, false);
			HTMLElement html = Find(document.Body, "html");
			// Top level: the doctype, an empty-tag text entry for the newline, then html.
			Assert.Equal(new[] { "!doctype", "", "html" }, Tags(document.Body));
			// The empty tags are the whitespace text between and around head and body.
			Assert.Equal(new[] { "", "head", "", "body", "" }, Tags(html));
			Assert.Equal(new[] { "title", "meta", "script" }, Tags(Find(html, "head")));
			Assert.Equal("main", Find(html, "body").Properties["class"]);
			HTMLElement div = Find(html, "div");
			Assert.Equal("outer", div.Properties["id"]);
			Assert.Equal(new[] { "p", "img" }, Tags(div));
			// A property that the tag does not have reads as "" rather than throwing.
			Assert.Equal(("/a.png", "A", ""), (div.SubElements[1].Properties["src"], div.SubElements[1].Properties["alt"], div.SubElements[1].Properties["missing"]));
			// InnerText joins the text of nested elements: "Hello " plus "there".
			Assert.Equal("Hello there", Find(div, "p").InnerText);
			Assert.Equal("there", Find(div, "b").InnerText);
			// The script body is kept as raw text, so the "<p>" inside its string literal does not
			// become an element.
			Assert.Equal("var s = \"<p>\" + x + \"</p>\";", Find(html, "script").InnerText);
			Assert.NotNull(Find(html, "!--"));
			// The form sits inside the td, so only tr is a direct child of table.
			Assert.Equal(new[] { "tr" }, Tags(Find(html, "table")));

			HTMLForm form = document.Forms["buy"];
			Assert.Equal(("buy", "/buy", "post"), (form.Name, form.Properties["action"], form.Properties["method"]));
			// The form's Fields hold the input and the select, not the option inside the select.
			Assert.Equal(2, form.Fields.Count);
			Assert.Equal(("qty", "2"), (form.Fields[0].Properties["name"], form.Fields[0].Properties["value"]));
			Assert.Equal(("select", "seat"), (form.Fields[1].Tag, form.Fields[1].Properties["name"]));
			Assert.StartsWith("<form name=\"buy\"", form.HTML);
			Assert.Contains("Order", document.Body.InnerText);
			Assert.Contains("Hello there", document.Body.InnerText);
		}

		/// <summary>
		/// Lists the tags of the direct children, in document order.
		/// </summary>
		private static string[] Tags(HTMLElement Element)
		{
			string[] tags = new string[Element.SubElements.Count];
			for(int i = 0; i < tags.Length; i++)
			{
				tags[i] = Element.SubElements[i].Tag;
			}
			return tags;
		}

		[Fact]
		public void MissingClosingTagThrowsUnlessTolerated()
		{
			const string html = "<div>one<br>two<p>three</p></div><span>four</span>";
			ApplicationException e = Assert.Throws<ApplicationException>(() => Parse(html, false));
			// In strict mode the void br tag counts as unclosed, and the message names it.
			Assert.Contains("closing tag br not encountered", e.Message);

			WebDocument document = Parse(html, true);
			Assert.Equal(new[] { "div", "span" }, Tags(document.Body));
			Assert.Equal("three", Find(document.Body, "p").InnerText);
			// br adds no text, so the div's InnerText is "onetwothree".
			Assert.Equal("onetwothree", document.Body.SubElements[0].InnerText);
		}

		[Fact]
		public void ClosingTagOfAnEnclosingElementEndsAnOpenOne()
		{
			// The closing </ul> is expected to end both open li elements. The stray </i> leaves
			// one empty-tag entry between ul and p.
			WebDocument document = Parse("<ul><li>a<li>b</ul></i><p>c</p>", true);
			Assert.Equal(new[] { "ul", "", "p" }, Tags(document.Body));
			Assert.Equal("ab", document.Body.SubElements[0].InnerText);
		}

		[Fact]
		public void UnterminatedTagThrowsHTMLParseException()
		{
			// A tag cut off before its ">" throws even with tolerance on, and the exception
			// carries the whole input in HTML.
			HTMLParseException e = Assert.Throws<HTMLParseException>(() => Parse("<p>text</p><img src=\"x.png\"", true));
			Assert.Equal("<p>text</p><img src=\"x.png\"", e.HTML);
		}

		[Fact]
		public void WriteParsedWritesTheHTMLToTheFile()
		{
			string file = Path.GetTempFileName();
			WebSession session = new WebSession();
			session.WriteParsed = true;
			session.ParsedFilename = file;
			// With WriteParsed set, the constructor itself writes the HTML, exactly as given, to
			// ParsedFilename.
			new WebDocument("http2://127.0.0.1/", "<p>saved</p>", session);
			Assert.Equal("<p>saved</p>", File.ReadAllText(file));
			File.Delete(file);
		}

		[Fact]
		public void PropertyListedAsIntegerReadsBackAsAnInt()
		{
			// IntegerParameters is static and shared by every parse, so it is reset in finally.
			// Listed names ("width") read back as a boxed int 40, while others ("height") stay the
			// string "30".
			HTMLParameterTypes.IntegerParameters = new[] { "width" };
			try
			{
				WebDocument document = Parse("<img width=\"40\" height=\"30\">", false);
				object[] values = document.Body.SubElements[0].Properties.Values.Cast<HTMLElementProperty>().Select(p => p.Value).ToArray();
				Assert.Contains(40, values);
				Assert.Contains("30", values);
			}
			finally
			{
				HTMLParameterTypes.IntegerParameters = new string[0];
			}
		}
	}
}
