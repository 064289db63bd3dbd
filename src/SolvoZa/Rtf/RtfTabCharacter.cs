/*
 * Paragraph content element marked with the RTF tab control word, a tab character.
 */
namespace SolvoZa.Rtf
{
    [RtfControlWord("tab")]
    public class RtfTabCharacter : RtfParagraphContentBase
    {
        public RtfTabCharacter() {}
    }
}
