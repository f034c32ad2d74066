using System;
using System.Globalization;

namespace WebLibrary
{
	/// <summary>
	/// One attribute of an HTML element: its name and its text.
	/// </summary>
	public class HTMLElementProperty
	{
		private string name;
		private string strvalue;

		public HTMLElementProperty(string PropertyName, string value)
		{
			name = PropertyName;
			strvalue = value;
		}

		/// <summary>
		/// The text of the attribute.
		/// </summary>
		public string StrValue
		{
			get
			{
				return strvalue;
			}
			set
			{
				strvalue = value;
			}
		}

		/// <summary>
		/// The typed value: a double for a name in HTMLParameterTypes.DoubleParameters, an int for
		/// one in HTMLParameterTypes.IntegerParameters, when the text reads as one; else the text.
		/// </summary>
		public object Value
		{
			get
			{
				double d;
				int i;
				if(Array.IndexOf(HTMLParameterTypes.DoubleParameters, name) != -1 && double.TryParse(strvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				{
					return d;
				}
				if(Array.IndexOf(HTMLParameterTypes.IntegerParameters, name) != -1 && int.TryParse(strvalue, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
				{
					return i;
				}
				return strvalue;
			}
		}
	}
}
