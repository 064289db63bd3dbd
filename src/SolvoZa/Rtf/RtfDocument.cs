using System.Collections.Generic;

namespace SolvoZa.Rtf
{
	/// <summary>
	/// An RTF document: its colour table and its contents. ToRtf writes it.
	/// </summary>
	[RtfEnclosingBraces]
	[RtfControlWord("rtf1")]
	public class RtfDocument
	{
		private List<RtfDocumentContentBase> _contents = new List<RtfDocumentContentBase>();

		[RtfControlWord]
		public bool Ansi
		{
			get { return true; }
		}

		[RtfInclude]
		public RtfColorTable RtfColors { get; private set; }

		[RtfInclude]
		public List<RtfDocumentContentBase> Contents
		{
			get { return _contents; }
		}

		/// <summary>
		/// The colours that RtfFormattedText.ColorIndex counts in.
		/// </summary>
		public List<RtfColor> ColorTable
		{
			get { return this.RtfColors.Colors; }
		}

		public RtfDocument()
		{
			this.RtfColors = new RtfColorTable();
		}

		public string ToRtf()
		{
			return RtfWriter.Write(this);
		}

		[RtfEnclosingBraces]
		[RtfControlWord("colortbl")]
		public class RtfColorTable
		{
			private List<RtfColor> _colors = new List<RtfColor>();

			[RtfInclude]
			public List<RtfColor> Colors
			{
				get { return _colors; }
			}
		}
	}
}
