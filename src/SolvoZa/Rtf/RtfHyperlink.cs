/*
 * Models an RTF hyperlink field as two nested parts. The instruction part holds a raw HYPERLINK
 * keyword and a quoted address, and the result part holds the visible formatted text. The
 * attributes name the control words field, fldinst and fldrslt, and mark each part for enclosing
 * braces. The Location and Text properties read and write through these parts, creating a part
 * when it is missing.
 */
using System;

namespace SolvoZa.Rtf
{
    /// <summary>
    /// Hyperlink field made of a field instruction and a field result.
    /// </summary>
    [RtfEnclosingBraces]
    [RtfControlWord("field")]
    public class RtfHyperlink : RtfParagraphContentBase
    {
        /// <summary>
        /// Reads and writes RtfLocation.Address. It returns an empty string when there is no
        /// location part, and the setter creates the part when it is absent.
        /// </summary>
        public string Location
        {
            get { return (this.RtfLocation == null ? String.Empty : this.RtfLocation.Address); }
            set
            {
                if (this.RtfLocation != null)
                {
                    this.RtfLocation.Address = value;
                }
                else
                {
                    this.RtfLocation = new RtfHyperlinkLocation(value);
                }
            }
        }

        /// <summary>
        /// Same pattern as Location, except that the getter returns null rather than an empty value
        /// when there is no text part.
        /// </summary>
        public RtfFormattedText Text
        {
            get
            {
                return (this.RtfText == null ? null : this.RtfText.Text);
            }
            set
            {
                if (this.RtfText != null)
                {
                    this.RtfText.Text = value;
                }
                else
                {
                    this.RtfText = new RtfHyperlinkText(value);
                }
            }
        }

        [RtfInclude]
        public RtfHyperlinkLocation RtfLocation { get; private set; }
        [RtfInclude]
        public RtfHyperlinkText RtfText { get; private set; }

        /// <summary>
        /// Creates both parts at once, so Location and Text are usable right after construction.
        /// </summary>
        public RtfHyperlink(string address, RtfFormattedText text)
        {
            this.RtfLocation = new RtfHyperlinkLocation(address);
            this.RtfText = new RtfHyperlinkText(text);
        }

        [RtfEnclosingBraces]
        [RtfControlWord("fldinst")]
        public class RtfHyperlinkLocation
        {
            /// <summary>
            /// Marked Raw and placed before Address, so the keyword is written before the quoted
            /// address.
            /// </summary>
            [RtfTextData(RtfTextDataType.Raw)]
            public string FieldType
            {
                get { return "HYPERLINK"; }
            }

            [RtfTextData(RtfTextDataType.HyperLink, Quotes = true)]
            public string Address { get; set; }

            public RtfHyperlinkLocation(string address)
            {
                this.Address = address;
            }
        }
        [RtfEnclosingBraces]
        [RtfControlWord("fldrslt")]
        public class RtfHyperlinkText
        {
            [RtfInclude]
            public RtfFormattedText Text { get; set; }

            public RtfHyperlinkText(RtfFormattedText text)
            {
                this.Text = text;
            }
        }
    }
}
