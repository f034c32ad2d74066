/*
 * Registers the custom schemes and sends one request with KeepAlive off, then reads the whole body
 * as text. It parses that text into a WebDocument and prints each form with its fields, and
 * finally passes the same raw text to Ticket.GetTickets.
 */
using System;
using System.IO;
using System.Net;
using TMPageRead;
using WebLibrary;

namespace Example
{
	/// <summary>
	/// Fetches a page on http2:// or https2://, then prints its status, its forms and the tickets in it.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Exactly one argument, the URL, is accepted; anything else exits with 2, kept apart
			// from the 1 used for a failed request or parse.
			if(args.Length != 1)
			{
				Console.Error.WriteLine("usage: dotnet run --project example -- URL");
				return 2;
			}
			try
			{
				// This runs before WebRequest.Create so that the casts to HttpRequest and
				// HttpResponse hold for the URL's scheme.
				HttpRequest.RegisterPrefixes();
				HttpRequest request = (HttpRequest)WebRequest.Create(args[0]);
				request.KeepAlive = false;
				HttpResponse response = (HttpResponse)request.GetResponse();
				Console.WriteLine("HTTP " + response.Status + " " + response.StatusString);
				string html = new StreamReader(response.GetResponseStream()).ReadToEnd();

				WebSession session = new WebSession();
				// WebSession throws ApplicationException for elements whose closing tag never
				// comes unless this is set.
				session.TolerateNoClosingTags = true;
				WebDocument document = new WebDocument(request.RequestUri.ToString(), html, session);
				foreach(HTMLForm form in document.Forms.Values)
				{
					Console.WriteLine("Form " + form.Name + " action " + form.Properties["action"]);
					foreach(HTMLElement field in form.Fields)
					{
						Console.WriteLine("  " + field.Tag + " " + field.Properties["name"] + " = " + field.Properties["value"]);
					}
				}
				// This works on the raw html string, not on the parsed document.
				foreach(Ticket ticket in Ticket.GetTickets(html))
				{
					Console.WriteLine(ticket);
				}
				return 0;
			}
			catch(Exception e)
			{
				// Any failure, from connecting through parsing, ends here and prints only the
				// exception's type name and message.
				Console.Error.WriteLine(e.GetType().Name + ": " + e.Message);
				return 1;
			}
		}
	}
}
