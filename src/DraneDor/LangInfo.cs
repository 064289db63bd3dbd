namespace DraneDor
{
	/// <summary>
	/// A language file and the names it gives its language.
	/// </summary>
	public class LangInfo
	{
		public string file_name;
		public string lang_name_english;
		public string lang_name_national;
		
		public override string ToString()
		{
			return StringUtils.IsEmptyString(lang_name_national) ? file_name : lang_name_national;
		}
	}
}
