/*
 * Document-level content element marked with the RTF page control word, a page break.
 */
namespace SolvoZa.Rtf
{
    [RtfControlWord("page")]
    public class RtfPageBreak : RtfDocumentContentBase
    {
        public RtfPageBreak()
        {
        }
    }
}
