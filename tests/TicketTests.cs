/*
 * Checks that Ticket.GetTickets turns an order confirmation page into one Ticket per seat.
 * Section, row and description come from the first shipValueRight block, and type, price and
 * quantity from the price block. A seat range expands into seat numbers, and a page without seats
 * gives seat zero. A page lacking either block gives an empty array. GetTicketsOld reads the older
 * table layout, taking one row per ticket and the seat range from a "Seats: x to y" line.
 */
using System.Globalization;
using TMPageRead;
using Xunit;

namespace Tests
{
	public class TicketTests
	{
		/// <summary>
		/// Format string for string.Format: {0} is the price without the dollar sign and {1} the
		/// quantity after " x ", so each test can vary both.
		/// </summary>
		private const string PriceBlock =
			"<div class=\"shipLabelLeft\">Type</div>\n<div class=\"shipValueRight\">Adult</div>\n<div class=\"clear\"></div>\n" +
			"<div class=\"shipLabelLeft\">Ticket Price</div>\n<div class=\"shipValueRight\">US ${0} x {1}</div>\n<div class=\"clear\"></div>\n" +
			"<div class=\"priceDetails\">\n<div class=\"priceRow\">Totals</div>\n</div>\n";

		/// <summary>
		/// An order confirmation page with seats 1 - 3 in Sec 101, row G.
		/// </summary>
		public static readonly string SeatedPage =
			"<html><body>\n<div class=\"shipValueRight\">Sec 101<br/>G<br />\n<span class=messageText>1 - 3</span>\n<br>Lower bowl, aisle\n</div>\n" +
			string.Format(PriceBlock, "45.50", 3) + "</body></html>";

		[Fact]
		public void SeatedPageGivesATicketPerSeat()
		{
			Ticket[] tickets = Ticket.GetTickets(SeatedPage);
			// The "1 - 3" range in the messageText span is expected to expand to one ticket per
			// seat, with both ends included.
			Assert.Equal(new[] { 1, 2, 3 }, System.Array.ConvertAll(tickets, t => t.SeatNumber));
			foreach(Ticket t in tickets)
			{
				Assert.Equal(("Sec 101", "G", "Adult", "Lower bowl, aisle", 45.50m), (t.Section, t.Row, t.Type, t.Description, t.Price));
			}
			Assert.Contains("Section: Sec 101 Row: G Price: 45.50", tickets[0].ToString());

			// The range and the quantity are changed together so that they stay consistent: "7 -
			// 8" with " x 2" gives seats 7 and 8.
			string twoSeats = SeatedPage.Replace("1 - 3", "7 - 8").Replace(" x 3", " x 2");
			Assert.Equal(new[] { 7, 8 }, System.Array.ConvertAll(Ticket.GetTickets(twoSeats), t => t.SeatNumber));
		}

		[Fact]
		public void GeneralAdmissionPageGivesTicketsOfSeatZero()
		{
			// No row and no seat range here: the text before the br is the section and the text
			// after it is the description, and the " x 2" quantity alone yields two tickets.
			string page = "<div class=\"shipValueRight\">Floor<br>Standing only</div>\n" + string.Format(PriceBlock, "20.00", 2);
			Ticket[] tickets = Ticket.GetTickets(page);
			Assert.Equal(2, tickets.Length);
			foreach(Ticket t in tickets)
			{
				Assert.Equal(("Floor", "Standing only", 20.00m, 0), (t.Section, t.Description, t.Price, t.SeatNumber));
			}
		}

		[Fact]
		public void PageWithoutTicketsGivesAnEmptyArray()
		{
			Assert.Empty(Ticket.GetTickets("<html><body><p>Your order is on its way.</p></body></html>"));
			// The section block is present but the price block is not, which is expected to give
			// no tickets.
			Assert.Empty(Ticket.GetTickets("<div class=\"shipValueRight\">Floor<br>Standing only</div>"));
		}

		[Fact]
		public void TableLayoutPageGivesTicketsThroughGetTicketsOld()
		{
			const string cell = "<TD class=\"ticketDetailsTable-right\">";
			string row = "<TR>" + cell + "101</TD>" + cell + "<SPAN class=\"extraSpace\">G</SPAN></TD>" + cell + "Adult</TD>" + cell + "US $45.50</TD>" + cell + "US $5.25<BR></TD>";
			// Two rows share one description cell through rowSpan="2", and each ticket is still
			// expected to carry "Lower bowl". The seats come from "Seats: 7 to 8".
			string page = "<TABLE>" + row + "<TD class=\"ticketDetailsTable-right\" rowSpan=\"2\">Lower bowl<BR></TD></TR>\n" + row + "</TR></TABLE>\n<P>Seats: 7 to 8</P>";
			CultureInfo culture = CultureInfo.CurrentCulture;
			// Pins the culture so that "45.50" and "5.25" read the same whatever the machine's
			// culture is. The finally block puts the old culture back for other tests.
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			try
			{
				Ticket[] tickets = Ticket.GetTicketsOld(page);
				Assert.Equal(new[] { 7, 8 }, System.Array.ConvertAll(tickets, t => t.SeatNumber));
				foreach(Ticket t in tickets)
				{
					Assert.Equal(("101", "G", "Adult", 45.50m, 5.25m, "Lower bowl"), (t.Section, t.Row, t.Type, t.Price, t.ConvenienceCharge, t.Description));
				}
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
