/*
 * Abstract paragraph content whose text lives in a StringBuilder that starts empty or with given
 * text and is extended at the end by AppendText.
 */
using System.Text;

namespace SolvoZa.Rtf
{
	// uses StringBuilder
	public abstract class RtfTextBase : RtfParagraphContentBase
	{
		protected StringBuilder sb;
		
		public RtfTextBase() :
			base()
		{
			sb = new StringBuilder();
		}

		public RtfTextBase(string text) :
			base()
		{
			sb = new StringBuilder(text);
		}

		public void AppendText(string text)
		{
			sb.Append(text);
		}
	}
}
