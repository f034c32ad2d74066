/*
 * Exercises the helpers around WebDocument. They cover splitting a URL into parts and resolving
 * relative URLs, HTML decoding and form encoding, and the lookup and copy rules of the cookie,
 * property, form and element collections. They also check equality on OperationState and the
 * string-to-string shape of PreProcessHTMLDelegate.
 */
using System;
using System.Net;
using WebLibrary;
using Xunit;

namespace Tests
{
	public class WebHelpersTests
	{
		[Fact]
		public void URLSplitsAndRelativeURLsResolve()
		{
			// Empty HTML is accepted; Domain keeps the port and Folder keeps both slashes.
			WebDocument document = new WebDocument("http2://127.0.0.1:8000/shop/order.html", "", new WebSession());
			Assert.Equal(("http2", "127.0.0.1:8000", "/shop/", "order.html"), (document.Protocol, document.Domain, document.Folder, document.Document));
			Assert.Equal("http2://127.0.0.1:8000/shop/next.html", document.GetAbsoluteURL("./next.html"));
			Assert.Equal("http2://127.0.0.1:8000/root.html", document.GetAbsoluteURL("/root.html"));
			// Surrounding spaces are trimmed, and an already absolute URL is returned unchanged.
			Assert.Equal("https2://other/x", document.GetAbsoluteURL(" https2://other/x "));
			// Each ".." climbs one folder: /shop/cart/ to /shop/ to /, then img/a.png is appended.
			Assert.Equal("http2://host/img/a.png", WebDocument.GetAbsoluteURL("http2://host/shop/cart/", "../../img/a.png"));
			Assert.Throws<ApplicationException>(() => WebDocument.GetAbsoluteURL("no address", "a.html"));
		}

		[Fact]
		public void HTMLDecodeAndEncode()
		{
			// Entities are decoded once, so "&amp;lt;" is expected to give "&lt;" and not "<".
			Assert.Equal("\"a\" & &lt;b> %41", WebDocument.HTMLDecode("&quot;a&quot; &amp; &amp;lt;b&gt; %2541"));
			Assert.Equal("A A", WebDocument.HTMLDecode("%2541 %41"));
			// Space becomes "+", the entities become the characters they stand for and are then
			// escaped as %26 and %3C, "/" becomes %2F, while "-", "_", "." and "é" stay as they
			// are.
			Assert.Equal("a+b%26-_.%2F%3Cé", WebDocument.HTMLEncode("a b&amp;-_./&lt;é"));
			Assert.Equal("%26x", WebDocument.HTMLEncode("&x"));
		}

		[Fact]
		public void CollectionsAndStateForCallers()
		{
			WebCookies cookies = new WebCookies();
			WebCookie id = new WebCookie();
			id.Value = "1";
			cookies.Add("id", id);
			// Add rejects a duplicate name, while the indexer replaces the entry.
			Assert.Throws<ArgumentException>(() => cookies.Add("id", new WebCookie()));
			WebCookie replaced = new WebCookie();
			cookies["id"] = replaced;
			WebCookies copy = (WebCookies)cookies.Clone();
			cookies.Remove("id");
			Assert.Null(cookies["id"]);
			// Clone copies the table but not the cookies: the copy keeps the same instance after
			// the original drops it.
			Assert.Same(replaced, copy["id"]);

			HTMLElementProperties properties = new HTMLElementProperties();
			properties["href"] = null;
			// A stored null and an absent key both read as "".
			Assert.Equal(("", ""), (properties["href"], properties["missing"]));
			Assert.Null(new HTMLForms()["none"]);
			// Through the non-generic IList, HTMLElements rejects anything that is not an element.
			Assert.Throws<ArgumentException>(() => ((System.Collections.IList)new HTMLElements()).Add("not an element"));

			// Create only builds the request object; no connection is made here.
			WebRequest request = WebRequest.Create("http://127.0.0.1/");
			byte[] data = { 1 };
			OperationState state = new OperationState { URL = "u", Data = data, Request = request, Cancelled = true };
			// Equality ignores Cancelled and compares Data by reference, so an equal-content array
			// of its own makes the states differ.
			Assert.Equal(state, new OperationState { URL = "u", Data = data, Request = request });
			Assert.NotEqual(state, new OperationState { URL = "u", Data = new byte[] { 1 }, Request = request });
			Assert.True(new OperationState { URL = "u" }.Equals(new OperationState { URL = "u" }));
			Assert.False(new OperationState { URL = "u" }.Equals(state));

			PreProcessHTMLDelegate upper = html => html.ToUpper();
			Assert.Equal("<P>", upper("<p>"));
		}
	}
}
