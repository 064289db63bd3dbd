namespace SolvoZa.Rtf
{
	/// <summary>
	/// What a paragraph holds: text and the special characters.
	/// </summary>
	public abstract class RtfParagraphContentBase
	{
	}
}
