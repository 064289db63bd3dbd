using System.Collections.Generic;

namespace SolvoZa.Rtf
{
	/// <summary>
	/// A paragraph with default formatting, \pard ... \par.
	/// </summary>
	[RtfControlWord("pard")]
	public class RtfParagraph : RtfDocumentContentBase
	{
		private List<RtfParagraphContentBase> _contents = new List<RtfParagraphContentBase>();

		[RtfInclude]
		public List<RtfParagraphContentBase> Contents
		{
			get { return _contents; }
		}

		[RtfControlWord]
		public bool Par
		{
			get { return true; }
		}
	}
}
