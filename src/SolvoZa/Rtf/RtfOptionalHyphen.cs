/*
 * Paragraph content element marked with the RTF - control word, an optional hyphen.
 */
namespace SolvoZa.Rtf
{
    [RtfControlWord("-")]
    public class RtfOptionalHyphen : RtfParagraphContentBase
    {
        public RtfOptionalHyphen() { }
    }
}
