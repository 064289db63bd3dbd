namespace SolvoZa.Rtf
{
	/// <summary>
	/// What a document holds: paragraphs and page breaks.
	/// </summary>
	public abstract class RtfDocumentContentBase
	{
	}
}
