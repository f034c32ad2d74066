namespace WebLibrary
{
	/// <summary>
	/// General HTML tag types.
	/// </summary>
	public abstract class HTMLTagTypes
	{
		/// <summary>
		/// List of tags that don't have an end tag.
		/// </summary>
		public static string[] NoEndTags = {"meta", "link", "img"};
		/// <summary>
		/// List of tags that cannot be parsed.
		/// </summary>
		public static string[] NotParseable = {"script"};
	}
}
