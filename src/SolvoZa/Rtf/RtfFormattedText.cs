namespace SolvoZa.Rtf
{
	/// <summary>
	/// Text in a group of its own with its character formatting.
	/// </summary>
	[RtfEnclosingBraces]
	public class RtfFormattedText : RtfTextBase
	{
		[RtfControlWord("b")]
		public bool Bold { get; set; }

		/// <summary>
		/// Index into the document's colour table; 0 is its first colour.
		/// </summary>
		[RtfControlWord("cf")]
		public int ColorIndex { get; set; }

		[RtfTextData(RtfTextDataType.Text)]
		public string Text
		{
			get { return sb.ToString(); }
		}

		public RtfFormattedText()
		{
		}

		public RtfFormattedText(string text) :
			base(text)
		{
		}
	}
}
