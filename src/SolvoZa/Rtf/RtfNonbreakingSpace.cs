/*
 * Paragraph content element marked with the RTF ~ control word, a nonbreaking space.
 */
namespace SolvoZa.Rtf
{
    [RtfControlWord("~")]
    public class RtfNonbreakingSpace : RtfParagraphContentBase
    {
        public RtfNonbreakingSpace() {}
    }
}
