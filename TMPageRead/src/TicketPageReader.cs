/*
 * Turns a ticket page's HTML into Ticket objects. GetTickets first normalizes the markup so the
 * static patterns can match it. It then pairs the seat block found by matchtickets1 with the type
 * and price block found by matchtickets2 and builds one Ticket per purchased quantity. If that
 * pair is not found, it falls back to the general-admission pattern, and failing that returns an
 * empty array. GetTicketsOld instead walks the table patterns in matchticketsDep match by match,
 * sharing seat and description state across matches.
 */
using System;
using System.Text;
using TMPageRead;
using System.Collections;
using System.Text.RegularExpressions;

namespace TMPageRead
{
	public class TicketPageReader
	{
	}
	/// <summary>
	/// One ticket's section, row, type, price, charges, seat number and description; code outside
	/// the assembly reads them only through get-only properties.
	/// </summary>
	[Serializable]
	public class Ticket
	{

		/// <summary>
		/// Captures in Value the text after a floatRight div's opening tag, up to the next closing
		/// tag.
		/// </summary>
		private static Regex matchDescs = new Regex("<div\\Wclass=\"floatRight\".*?>(?<Value>.*?)</", RegexOptions.IgnoreCase);
		/// <summary>
		/// Captures the currency word, a dollar price with optional sign and decimals, and the
		/// quantity written after "x ".
		/// </summary>
		private static Regex matchPrices = new Regex("(?<Currency>\\w*)\\W\\W*(?<Price>\\$(\\+|-)?[0-9][0-9]*(\\.[0-9]*)?).*?x\\s(?<Quantity>\\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Seated block: section, row, a seat or "start - end" range inside a messageText span,
		/// then the description, separated by plain &lt;br&gt; tags, which is why GetTickets
		/// rewrites &lt;br/&gt; first.
		/// </summary>
		private static Regex matchtickets1 = new Regex("<div class=\"shipValueRight\">(?<Section>.+?)<br>(?<Row>\\w+?)<br>\\s*<span\\s*class=\"messageText\">(?<StartSeat>\\w+?)( - (?<EndSeat>\\w+?))*</span>\\s*<br>(?<Description>.+?)\\s*</div>", RegexOptions.IgnoreCase);
		/// <summary>
		/// Same shape as matchtickets1, but the row and seat part may be absent, so a section
		/// followed directly by a description also matches.
		/// </summary>
		private static Regex matchGA = new Regex("<div class=\"shipValueRight\">(?<Section>.+?)<br>((?<Row>\\w+?)<br>\\s*<span\\s*class=\"messageText\">(?<StartSeat>\\w+?)( - (?<EndSeat>\\w+?))*</span>\\s*<br>)*(?<Description>.+?)\\s*</div>", RegexOptions.IgnoreCase);
		
		/// <summary>
		/// Captures Type and "CUR $price x qty" without the dollar sign; the trailing group for the
		/// convenience charge after the Price Details header may match zero times.
		/// </summary>
		private static Regex matchtickets2 = new Regex("<div class=\"shipLabelLeft\"\\s*>Type\\s*</div>\\s*<div class=\"shipValueRight\">(?<Type>.+?)\\s*</div>\\s*<div class=\"clear\">\\s*</div>\\s*<div class=\"shipLabelLeft\"\\s*>Ticket Price\\s*</div>\\s*<div class=\"shipValueRight\">(?<Currency>\\S+?) \\$(?<Price>\\S+?) x (?<Quantity>\\d+?)\\s*\\s*</div>\\s*<div class=\"clear\">\\s*</div>\\s*<div.*>\\s*<div.*>(<img.*>\\s*<strong>Price Details\\s*</strong>\\s*<div class=\"clear\">\\s*</div>\\s*</div>\\s*<div.*>\\s*</div>\\s*</div>\\s*.+<div class=\"shipLabelLeft\">Convenience Charge\\s*</div>\\s*<div class=\"shipValueRight\">\\w+ \\$(?<ConvenienceCharge>(\\S+)?) x \\S+\\s*</div>)*", RegexOptions.IgnoreCase);

		/// <summary>
		/// Alternatives: a row with a building charge, a row without one, a "Seats: a to b" line,
		/// and a rowspan description cell; a match fills only its own alternative's groups.
		/// </summary>
		private static Regex matchticketsDep = new Regex("(<TD\\W\\\"*class=\\\"*ticketDetailsTable-right\\\"*>\\W*(?<Section>[\\w|\\W]*?)</TD>\\W*<TD\\W\\\"*class=\\\"*ticketDetailsTable-right\\\"*><SPAN\\W\\\"*class=\\\"*extraSpace\\\"*>\\W*(?<Row>\\w*)</SPAN></TD>\\W*<TD\\Wclass=\\\"*ticketDetailsTable-right\\\"*>\\W*(?<Type>.*?)</TD>\\W*<TD\\Wclass=\\\"*ticketDetailsTable-right\\\"*>\\W*(?<Currency>\\w*)\\W\\W*(?<Price>\\$(\\+|-)?[0-9][0-9]*(\\.[0-9]*)?)</TD>\\W*<TD\\W\\\"*class=\\\"*ticketDetailsTable-right\\\"*>\\w+\\W*(?<BuildingFacilityCharge>\\$(\\+|-)?[0-9][0-9]*(\\.[0-9]*)?)</TD>\\W*<TD\\W\\\"*class=\\\"*ticketDetailsTable-right\\\"*>\\w+\\W*(?<ConvenienceCharge>\\$(\\+|-)?[0-9][0-9]*(\\.[0-9]*)?)<BR)|(<TD\\W\\\"*class=\\\"*ticketDetailsTable-right\\\"*>\\W*(?<Section>\\w*)\\W*</TD>\\W*<TD\\W\\\"*class=\\\"*ticketDetailsTable-right\\\"*><SPAN\\Wclass=\\\"*extraSpace\\\"*>\\W*(?<Row>\\w*)</SPAN></TD>\\W*<TD\\Wclass=\\\"*ticketDetailsTable-right\\\"*>\\W*(?<Type>.*?)</TD>\\W*<TD\\Wclass=\\\"*ticketDetailsTable-right\\\"*>\\W*(?<Currency>\\w*)\\W\\W*(?<Price>\\$(\\+|-)?[0-9][0-9]*(\\.[0-9]*)?)</TD>\\W*<TD\\Wclass=\\\"*ticketDetailsTable-right\\\"*>\\w+\\W\\W*(?<ConvenienceCharge>\\$(\\+|-)?[0-9][0-9]*(\\.[0-9]*)?)<BR)|Seats: \\W*(?<StartSeat>\\w*)\\W*to\\W*\\W*(?<EndSeat>\\w*)|<TD\\Wclass=\\\"*ticketDetailsTable-right\\\"\\WrowSpan=\\\"\\d\\\">\\W*(?<Description>.*?)<BR>\\W*</TD>\\W*</TR>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		
		private decimal buildingcharge;
		private decimal convcharge;
		private string description;
		private decimal price;
		private string row;
		/// <summary>
		/// Internal so GetTicketsOld can shift seat numbers after the tickets are built.
		/// </summary>
		internal int seatnum;
		private string sect;
		private string type;
		/// <summary>
		/// Used by the general-admission branch, which sets only description, section and price;
		/// row and type stay null and the other numbers stay 0.
		/// </summary>
		protected internal Ticket() 
		{
		}

		protected internal Ticket(string section, string row, string type, decimal pr, decimal convcharge, int seatnum, string descr, decimal building) 
		{
			this.sect = section;
			this.row = row;
			this.type = type;
			this.price = pr;
			this.convcharge = convcharge;
			this.seatnum = seatnum;
			this.description = descr;
            this.buildingcharge = building;
		}

		public static Ticket[] GetTickets(string htmlsource)
		{
			// Strips style attributes, unifies <br/> to <br>, trims spaces inside tag brackets and
			// quotes bare class and id values, so the patterns see one spelling of each tag.
			htmlsource = Regex.Replace(htmlsource, @"style=""[^""]+?""", "");
			htmlsource = Regex.Replace(htmlsource, @"<br\s*/>", "<br>");
			htmlsource = Regex.Replace(htmlsource, @"<\s+", "<");
			htmlsource = Regex.Replace(htmlsource, @"\s+>", ">");
			htmlsource = Regex.Replace(htmlsource, @"class=(?<Section>\w+)", @"class=""$1""");
			htmlsource = Regex.Replace(htmlsource, @"id=(?<Section>\w+)", @"id=""$1""");
			
			// Every line break ends up as spaces; on Windows "a\r\nb" becomes "a\r\r\nb" and then
			// "a   b", which the patterns' \s* absorbs.
			htmlsource = Regex.Replace(htmlsource, "\n", Environment.NewLine);
			htmlsource = Regex.Replace(htmlsource, @"[\r\n]", " ");
			htmlsource = Encoding.Unicode.GetString(Encoding.Unicode.GetBytes(htmlsource));
			Ticket[] parsedTickets;
			int i;
			Match tNums = matchtickets1.Match(htmlsource);
			Match tNums2 = matchtickets2.Match(htmlsource);
			// int.Parse below throws FormatException if a seat or quantity is not numeric, since
			// seat groups accept any word characters.
			if (tNums.Success && tNums2.Success) 
			{
				// Quantity from the price line sets the ticket count.
				parsedTickets = new Ticket[int.Parse(tNums2.Groups["Quantity"].Value)];
				string endSeat = tNums.Groups["EndSeat"].Value;
				// A single seat has no range, so start and end coincide and diff is 0.
				if (endSeat.Equals(""))
					endSeat = tNums.Groups["StartSeat"].Value;
				
				int diff = Math.Abs(int.Parse(endSeat) - int.Parse(tNums.Groups["StartSeat"].Value));
				// The step spreads the tickets from the start seat to the end seat. For seats 1 - 3
				// with quantity 3 it is 2 / 2 = 1, giving seats 1, 2, 3; seats 1 - 2 give 1, 2.
				int step = parsedTickets.Length > 1 ? diff / (parsedTickets.Length - 1) : 0;
				
				int stSeat = int.Parse(tNums.Groups["StartSeat"].Value);
				for (i = 0; i < parsedTickets.Length; stSeat += step, i++)
				{
					// Price is parsed with Currency styles under the current culture, so
					// "1,234.50" gives 1234.50; an unmatched convenience charge becomes 0.
					parsedTickets[i] = new Ticket(tNums.Groups["Section"].Value, tNums.Groups["Row"].Value, tNums2.Groups["Type"].Value, decimal.Parse(tNums2.Groups["Price"].Value, System.Globalization.NumberStyles.Currency), tNums2.Groups["ConvenienceCharge"].Success ? decimal.Parse(tNums2.Groups["ConvenienceCharge"].Value, System.Globalization.NumberStyles.Currency) : new System.Decimal(0), stSeat, tNums.Groups["Description"].Value, tNums2.Groups["BuildingFacilityCharge"].Success ? decimal.Parse(tNums2.Groups["BuildingFacilityCharge"].Value, System.Globalization.NumberStyles.Currency) : new System.Decimal(0));
				}
				return parsedTickets;
			}
			//Deal with GA
			else if ((tNums = matchGA.Match(htmlsource)).Success) 
			{
				string sect = tNums.Groups["Section"].Value, desc = tNums.Groups["Description"].Value;
				decimal price = new Decimal(0);
				// matchGA also matches seated blocks, so this branch is reached when matchtickets2
				// failed. There is then no quantity, and no tickets.
				int LENGTH = tNums2.Success ? int.Parse(tNums2.Groups["Quantity"].Value) : 0;
				// Sums Price over every successive matchtickets2 match, so each general-admission
				// ticket carries the total.
				while(tNums2.Success) 
				{
					price += decimal.Parse(tNums2.Groups["Price"].Value, System.Globalization.NumberStyles.Any);
					tNums2 = tNums2.NextMatch();
				}
				parsedTickets = new Ticket[LENGTH];
				for (i = 0; i < LENGTH; i++) 
				{
					Ticket g = new Ticket();
					g.description = desc;
					g.sect = sect;
					g.price = price;
					parsedTickets[i] = g;
				}
				return parsedTickets;
			}
			else return new Ticket[0];

		}
		
		/// <summary>
		/// Row matches become tickets numbered 0, 1, 2 in page order. Seat and description matches
		/// set shared state, which is applied at the end. For "Seats: 10 to 12" and three rows, the
		/// tickets get 10, 11, 12.
		/// </summary>
		[Obsolete]
		public static Ticket[] GetTicketsOld(string htmlsource)
		{
			System.Collections.ArrayList tickets = new ArrayList();
			Match m = matchticketsDep.Match(htmlsource);
			int seats = 0;
			int startSeats = 0;
			string descr = "";
			int i = 0;

			while(m.Success)
			{
				// An empty Section means the match came from the seat-range or description
				// alternative.
				if(m.Groups["Section"].Value == "")
				{
					if(descr == "" && (m.Groups["Description"].Value != "" && m.Groups["Description"].Value != string.Empty))
					{
						// Only the first non-empty description is kept, with <BR> and <br> turned
						// into line breaks.
						descr = m.Groups["Description"].Value.Trim().Replace("<BR>",Environment.NewLine).Replace("<br>",Environment.NewLine);
						m = m.NextMatch();
						
						++i;
					}
					else
					{
						++i;
						// i counts non-row matches; this match is consumed only when i reaches 2,
						// otherwise the same match is read again on the next pass.
						startSeats = int.Parse(m.Groups["StartSeat"].Value);
						if(i == 2)
						{
							m = m.NextMatch();
						}
					}
					
					continue;
				}
				// If the match has no building charge value, TryParse fails and sets the out value
				// to 0.
				decimal BuildingCharge = new decimal(-1);
				decimal.TryParse(m.Groups["BuildingFacilityCharge"].Value, System.Globalization.NumberStyles.Currency, null, out BuildingCharge);
				Ticket t = new Ticket(m.Groups["Section"].Value.Trim(),
					m.Groups["Row"].Value.Trim(),
					m.Groups["Type"].Value.Trim(),
					decimal.Parse(m.Groups["Price"].Value.Trim(), System.Globalization.NumberStyles.Currency),
					decimal.Parse(m.Groups["ConvenienceCharge"].Value.Trim(), System.Globalization.NumberStyles.Currency),
					seats++,
					descr,BuildingCharge);
					
				tickets.Add(t);
				
				m = m.NextMatch();
			}
			// Seat range and description may come after the rows, so they are applied only once
			// every ticket exists.
			foreach(Ticket t in tickets)
			{
				t.seatnum += startSeats;
				t.description = descr;
			}
			return (tickets.ToArray(typeof(Ticket))) as Ticket[];
		}
		
		
		public override string ToString() 
		{
			// Builds a multi-line summary of every property for display.
			return "Section: "+this.Section+" Row: "+this.Row+" Price: "+this.Price+Environment.NewLine+" Building Charge: "+this.BuildingCharge+"Conveneince Charge: "+this.ConvenienceCharge+Environment.NewLine+" Description: "+this.Description+Environment.NewLine+" Seat Number: "+this.SeatNumber+"Type: "+this.Type;
		}

		public decimal BuildingCharge
		{
			get
			{
				return this.buildingcharge;
			}
		}
		public decimal ConvenienceCharge
		{
			get
			{
				return this.convcharge;
			}
		}
		public string Description
		{
			get
			{
				return this.description;
			}
		}
		public decimal Price
		{
			get
			{
				return this.price;
			}
		}
		public string Row
		{
			get
			{
				return this.row;
			}
		}
		public int SeatNumber
		{
			get
			{
				return this.seatnum;
			}
		}
		public string Section
		{
			get
			{
				return this.sect;
			}
		}
		public string Type
		{
			get
			{
				return this.type;
			}
		}

	}
}
