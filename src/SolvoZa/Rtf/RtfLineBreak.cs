/*
 * Paragraph content element marked with the RTF line control word, a line break.
 */
namespace SolvoZa.Rtf
{
    [RtfControlWord("line")]
    public class RtfLineBreak : RtfParagraphContentBase
    {
        public RtfLineBreak() { }
    }
}
