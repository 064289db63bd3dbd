namespace SolvoZa.Rtf
{
	/// <summary>
	/// The Rtf attributes of one field or property.
	/// </summary>
	internal class RtfAttributeInfo
	{
		internal RtfControlWordAttribute ControlWord;
		internal RtfIncludeAttribute Include;
		internal RtfTextDataAttribute TextData;

		internal bool HasAttributes
		{
			get { return ControlWord != null || Include != null || TextData != null; }
		}
	}
}
